/*
 * Draws a small, borderless, always-on-top strip that shows frame rate, recorded length and the
 * current phase, coloured by State. The constructor loads a font from the resources into unmanaged
 * memory, builds one pen-and-brush tool per colour, and starts a thread-pool timer that
 * invalidates the form four times a second. Values set through the public properties therefore
 * appear on the next tick. Dispose stops that timer before the font memory and tools are released.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LansaLin.Drawing;
using LansaLin.Extensions;
using LansaLin.Core.Helpers;
using LansaLin.Properties;
using Timer = System.Threading.Timer;

namespace LansaLin.Forms
{
    public partial class RecordingForm : Form
    {
        private PrivateFontCollection _fontCollection;
        private IntPtr _fontDataPointer;
        private Font _drawFont;

        private BasicMultiTool _redTool;
        private BasicMultiTool _greenTool;
        private BasicMultiTool _yellowTool;

        private Timer _timer;

        /// <summary>
        /// Showing the form leaves the currently active window focused.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                // WS_EX_TOOLWINDOW, WS_EX_NOACTIVATE and WS_EX_COMPOSITED
                CreateParams cp = base.CreateParams;
                // Together these keep the strip out of the task switcher, stop clicks from
                // activating it, and double-buffer the painting of the window and its children.
                cp.ExStyle |= 0x00000080 | 0x08000000 | 0x02000000;
                return cp;
            }
        }

        public double RecordedFPS { get; set; }

        public TimeSpan RecordedLength { get; set; }

        public RecordVideoState State { get; set; }

        /// <summary>
        /// Hours, minutes, seconds and hundredths, so 1:02:03 shows as 1:02:03.00 and still fits
        /// between the dividers.
        /// </summary>
        public string LengthText => $"Length: {RecordedLength:h\\:mm\\:ss\\.ff}";

        public RecordingForm()
        {
            InitializeComponent();

            byte[] fontData = Resources.Font_HackRegular;
            _fontCollection = new PrivateFontCollection();
            // AddMemoryFont reads the font from this unmanaged block, so the block stays allocated
            // for the form's lifetime and is freed only in Dispose.
            _fontDataPointer = Marshal.AllocHGlobal(fontData.Length);
            
            Marshal.Copy(fontData, 0, _fontDataPointer, fontData.Length);
            _fontCollection.AddMemoryFont(_fontDataPointer, fontData.Length);
            // Takes the first family the resource supplies, at 8 points; every label uses it.
            _drawFont = new Font(_fontCollection.Families[0], 8);

            _redTool = new BasicMultiTool(Color.FromArgb(247, 138, 126));
            _yellowTool = new BasicMultiTool(Color.FromArgb(248, 224, 126));
            _greenTool = new BasicMultiTool(Color.FromArgb(125, 246, 176));

            // The callback runs on a thread-pool thread, first after 50 ms and then every 250 ms,
            // and goes through InvokeIfRequired to reach the form's thread. The property setters
            // never invalidate, so new values show up at most a quarter second late.
            _timer = new Timer(obj => this.InvokeIfRequired(Invalidate), null, 50, 250);

            // Double buffering keeps the four full repaints a second from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        private void RecordingForm_Paint(object sender, PaintEventArgs e)
        {
            // One pixel less on each side, because DrawRectangle with a one-pixel pen puts the
            // right and bottom lines on those coordinates; at the fixed 300 by 20 size this is 0,0
            // to 299,19.
            var rect = Rectangle.FromLTRB(0, 0, Width - 1, Height - 1);

            e.Graphics.Clear(Color.Black);

            // State picks the colour and the last label: red for Recording, yellow for Encoding,
            // green for Sending. Any other value leaves the strip plain black.
            switch (State)
            {
                case RecordVideoState.Recording:
                    e.Graphics.DrawRectangle(_redTool.Pen, rect);
                    // F1 rounds to one decimal, so 29.97 shows as FPS: 30.0.
                    e.Graphics.DrawString($"FPS: {RecordedFPS:F1}", _drawFont, _redTool.Brush, 4, 4);

                    // Dividers at x 71 and 195 split the strip into three fields, and each label
                    // starts 4 pixels right of its divider.
                    e.Graphics.DrawLine(_redTool.Pen, 71, 0, 71, Height - 1);
                    e.Graphics.DrawString(LengthText, _drawFont, _redTool.Brush, 75, 4);

                    e.Graphics.DrawLine(_redTool.Pen, 195, 0, 195, Height - 1);
                    e.Graphics.DrawString($"Recording...", _drawFont, _redTool.Brush, 199, 4);

                    break;

                case RecordVideoState.Encoding:
                    e.Graphics.DrawRectangle(_yellowTool.Pen, rect);
                    e.Graphics.DrawString($"FPS: {RecordedFPS:F1}", _drawFont, _yellowTool.Brush, 4, 4);

                    e.Graphics.DrawLine(_yellowTool.Pen, 71, 0, 71, Height - 1);
                    e.Graphics.DrawString(LengthText, _drawFont, _yellowTool.Brush, 75, 4);

                    e.Graphics.DrawLine(_yellowTool.Pen, 195, 0, 195, Height - 1);
                    e.Graphics.DrawString($"Encoding...", _drawFont, _yellowTool.Brush, 199, 4);

                    break;

                case RecordVideoState.Sending:
                    e.Graphics.DrawRectangle(_greenTool.Pen, rect);
                    e.Graphics.DrawString($"FPS: {RecordedFPS:F1}", _drawFont, _greenTool.Brush, 4, 4);

                    e.Graphics.DrawLine(_greenTool.Pen, 71, 0, 71, Height - 1);
                    e.Graphics.DrawString(LengthText, _drawFont, _greenTool.Brush, 75, 4);

                    e.Graphics.DrawLine(_greenTool.Pen, 195, 0, 195, Height - 1);
                    e.Graphics.DrawString($"Sending...", _drawFont, _greenTool.Brush, 199, 4);

                    break;
            }
        }

        /// <summary>
        /// The timer is stopped first so no repaint runs while the font and tools are released. The
        /// font and its collection are disposed before their memory is freed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GCHelper.DisposeIfNotNull(ref _timer);

                GCHelper.DisposeIfNotNull(ref _drawFont);
                GCHelper.DisposeIfNotNull(ref _fontCollection);
                Marshal.FreeHGlobal(_fontDataPointer);

                GCHelper.DisposeIfNotNull(ref _redTool);
                GCHelper.DisposeIfNotNull(ref _yellowTool);
                GCHelper.DisposeIfNotNull(ref _greenTool);

                components?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
