using System;
using System.Drawing;
using System.Windows.Forms;
using LansaLin.Core.Helpers;
using LansaLin.Drawing;
using LansaLin.Helpers;

namespace LansaLin.Forms
{
    /// <summary>
    /// Shows a capture over the whole screen and lets the user select the part to send: drag to
    /// select, drag inside the selection to move it, drag near its edges to resize it. Enter
    /// accepts the selection, Escape closes without one.
    /// </summary>
    public class ScreenshotForm : Form
    {
        private const int ProximityThreshold = 8;

        private readonly Bitmap _image;
        private BasicMultiTool _selectionTool = new BasicMultiTool(Color.FromArgb(125, 246, 176));
        private SolidBrush _dimBrush = new SolidBrush(Color.FromArgb(128, Color.Black));
        private Func<Point, Rectangle> _drag;

        public Rectangle Selection { get; private set; }

        /// <summary>
        /// The selected part of the capture once Enter accepts it; the caller owns it.
        /// </summary>
        public Bitmap SelectedImage { get; private set; }

        public ScreenshotForm(Bitmap image)
        {
            _image = image;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.FromPoint(CursorHelper.GetCursorPosition()).Bounds;
            TopMost = true;
            ShowInTaskbar = false;
            Cursor = Cursors.Cross;
            DoubleBuffered = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            var start = e.Location;
            var selection = Selection;
            var proximity = selection.IsEmpty ? Proximity.None : RectangleHelper.DetermineProximity(selection, start, ProximityThreshold);

            if (proximity != Proximity.None)
            {
                _drag = point => RectangleHelper.FromCoordinates(
                    selection.Left + (proximity.ContainsProximity(Proximity.Left) ? point.X - start.X : 0),
                    selection.Right + (proximity.ContainsProximity(Proximity.Right) ? point.X - start.X : 0),
                    selection.Top + (proximity.ContainsProximity(Proximity.Top) ? point.Y - start.Y : 0),
                    selection.Bottom + (proximity.ContainsProximity(Proximity.Bottom) ? point.Y - start.Y : 0));
            }
            else if (selection.Contains(start))
            {
                _drag = point => RectangleHelper.Move(selection, point.X - start.X, point.Y - start.Y, ClientRectangle);
            }
            else
            {
                _drag = point => RectangleHelper.FromPoints(start, point);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_drag == null)
                return;

            Selection = Rectangle.Intersect(_drag(e.Location), ClientRectangle);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _drag = null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.Enter && !Selection.IsEmpty)
            {
                SelectedImage = _image.Clone(Selection, _image.PixelFormat);
                Close();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(_image, 0, 0, _image.Width, _image.Height);

            foreach (var cell in RectangleHelper.Xor(Selection, ClientRectangle))
            {
                e.Graphics.FillRectangle(_dimBrush, cell);
            }

            if (!Selection.IsEmpty)
                e.Graphics.DrawRectangle(_selectionTool.Pen, Selection);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GCHelper.DisposeIfNotNull(ref _selectionTool);
                GCHelper.DisposeIfNotNull(ref _dimBrush);
            }

            base.Dispose(disposing);
        }
    }
}
