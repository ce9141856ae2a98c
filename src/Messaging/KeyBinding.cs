using System.Windows.Forms;

namespace LansaLin.Messaging
{
    /// <summary>
    /// A key with the modifiers that must be held with it to raise a global hotkey.
    /// </summary>
    public class KeyBinding
    {
        public Keys Key { get; set; }

        public KeyModifier Modifiers { get; set; }
    }
}
