using System.Windows.Forms;

namespace LansaLin.Messaging
{
    /// <summary>
    /// The key and modifiers carried by a WM_HOTKEY message.
    /// </summary>
    public class PressedHotKey
    {
        public Keys Keys { get; set; }

        public KeyModifier Modifiers { get; set; }
    }
}
