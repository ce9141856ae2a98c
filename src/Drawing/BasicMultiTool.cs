using System;
using System.Drawing;

namespace LansaLin.Drawing
{
    /// <summary>
    /// A pen and a brush of one colour, for drawing outlines and text alike.
    /// </summary>
    public class BasicMultiTool : IDisposable
    {
        public Pen Pen { get; private set; }

        public SolidBrush Brush { get; private set; }

        public BasicMultiTool(Color color)
        {
            Pen = new Pen(color);
            Brush = new SolidBrush(color);
        }

        public void Dispose()
        {
            Pen.Dispose();
            Brush.Dispose();
        }
    }
}
