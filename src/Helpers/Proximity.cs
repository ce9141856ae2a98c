using System;

namespace LansaLin.Helpers
{
    /// <summary>
    /// The sides of a rectangle that a point lies near.
    /// </summary>
    [Flags]
    public enum Proximity
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }
}
