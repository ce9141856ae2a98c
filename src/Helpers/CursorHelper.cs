using System.Drawing;
using System.Windows.Forms;

namespace LansaLin.Helpers
{
    public static class CursorHelper
    {
        /// <summary>
        /// The pointer's position in virtual-desktop coordinates.
        /// </summary>
        public static Point GetCursorPosition()
        {
            return Cursor.Position;
        }

        /// <summary>
        /// Draws the pointer onto graphics that hold a copy of bounds, where it stands relative
        /// to bounds.
        /// </summary>
        public static void DrawCursor(Rectangle bounds, Graphics graphics)
        {
            var position = GetCursorPosition();
            var cursor = Cursor.Current ?? Cursors.Default;
            var hotSpot = cursor.HotSpot;

            cursor.Draw(graphics, new Rectangle(position.X - bounds.X - hotSpot.X, position.Y - bounds.Y - hotSpot.Y, cursor.Size.Width, cursor.Size.Height));
        }
    }
}
