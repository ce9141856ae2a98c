/*
 * Registers a system-wide hotkey on a window handle and unregisters it on disposal or
 * finalization. ParseHotKey decodes the key and modifiers from a hotkey message's LParam.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using LansaLin.Windows;

namespace LansaLin.Messaging
{
    public class GlobalHotKey : IDisposable
    {
        /// <summary>
        /// Shared by all instances so that each registration gets its own id; Interlocked keeps the
        /// ids distinct when instances are built on several threads.
        /// </summary>
        private static int GlobalId;

        IntPtr _handle;
        int _id;

        public GlobalHotKey(IntPtr handle, KeyBinding keyBinding)
        {
            _handle = handle;
            _id = Interlocked.Increment(ref GlobalId);
            // The binding's modifier flags are ORed with 0x4000. Dispose unregisters with this
            // same handle and id pair.
            NativeMethods.RegisterHotKey(_handle, _id, (int)keyBinding.Modifiers | 0x4000, (int)keyBinding.Key);
        }

        /// <summary>
        /// The high word of LParam holds the key code and the low word holds the modifiers; for
        /// example, 0x00410002 yields Keys 0x41 and modifiers 2.
        /// </summary>
        public static PressedHotKey ParseHotKey(Message m)
        {
            return new PressedHotKey()
            {
                Keys = (Keys)((int)(m.LParam.ToInt64() >> 16) & 0xFFFF),
                Modifiers = (KeyModifier)((int)m.LParam.ToInt64() & 0xFFFF)
            };
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            NativeMethods.UnregisterHotKey(_handle, _id);
        }

        ~GlobalHotKey()
        {
            Dispose(false);
        }

        #endregion
    }
}
