using System;

namespace LansaLin.Messaging
{
    /// <summary>
    /// Hotkey modifiers, valued as RegisterHotKey and WM_HOTKEY take them.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}
