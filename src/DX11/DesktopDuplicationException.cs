using System;

namespace LansaLin.DX11
{
    /// <summary>
    /// Thrown when access to the desktop duplication is lost, for example on a display mode change;
    /// Reconnect restores it.
    /// </summary>
    public class DesktopDuplicationException : Exception
    {
        public DesktopDuplicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
