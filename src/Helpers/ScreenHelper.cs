/*
 * Captures the whole screen under the mouse cursor into a new 32-bit bitmap, which the caller must
 * dispose.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LansaLin.Helpers
{
    public static class ScreenHelper
    {
        public static Bitmap CaptureScreen()
        {
            var screen = Screen.FromPoint(CursorHelper.GetCursorPosition());

            var image = new Bitmap(screen.Bounds.Width, screen.Bounds.Height, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(image))
            {
                // Copying from the screen's own origin puts a monitor at offset or negative
                // coordinates at 0,0 of the bitmap.
                g.CopyFromScreen(screen.Bounds.X, screen.Bounds.Y, 0, 0, screen.Bounds.Size, CopyPixelOperation.SourceCopy);
            }

            return image;
        }
    }
}
