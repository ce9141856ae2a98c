/*
 * Captures one screen through desktop duplication on a single long-running task, paced to a target
 * frame rate. Each frame is encoded to Motion JPEG at quality 80. The encoded bytes replace the
 * front buffer, and listeners are notified after each frame. The raw pixels of the first frame are
 * copied once and turned into a Bitmap only when FirstFrame is read. Counters for frames, length
 * and average rate are updated on the capture thread, and EndRecording or Dispose stops the loop
 * through a shared stop signal.
 */
namespace LansaLin.Video
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using LansaLin.Core.Helpers;
    using LansaLin.DX11;

    using Helpers;

    using SharpAvi.Codecs;

    public class DXScreenRecorder : IScreenRecorder
    {
        private Screen _screen;
        private Task _capturingTask;
        private ManualResetEventSlim _stopSignal;
        private Double _framesPerSecond;
        private Byte[] _frontBuffer;
        private DesktopDuplicator _duplicator;
        /// <summary>
        /// Raw 32-bit pixels of the first captured frame, kept so FirstFrame can build its bitmap
        /// on demand.
        /// </summary>
        private Byte[] _firstFrameBuffer;
        private Bitmap _firstFrame;

        public event OnRecordedFrame OnRecordedFrame;

        public Double RecordedFPS { get; private set; }
        
        public TimeSpan RecordedLength { get; private set; }

        public Int32 RecordedFrames { get; private set; }

        public Bitmap FirstFrame
        {
            get
            {
                if (this._firstFrame != null)
                {
                    return this._firstFrame;
                }
                if (this._firstFrameBuffer == null)
                {
                    return null;
                }

                // The bitmap is built on the first read and cached. Later reads return the same
                // instance, which Dispose releases.
                this._firstFrame = new Bitmap(
                    this._screen.Bounds.Width, 
                    this._screen.Bounds.Height);

                var bmpData = this.FirstFrame.LockBits(
                    new Rectangle(Point.Empty, this._screen.Bounds.Size), 
                    ImageLockMode.WriteOnly, 
                    PixelFormat.Format32bppRgb);
                // The copy assumes the buffer holds width × height × 4 bytes, matching the 32bpp
                // lock on the full screen bounds.
                Marshal.Copy(
                    this._firstFrameBuffer, 
                    0, 
                    bmpData.Scan0, 
                    this._firstFrameBuffer.Length);
                this.FirstFrame.UnlockBits(bmpData);

                return this._firstFrame;
            }
        }

        public DXScreenRecorder(
            Screen screen,
            Int32 fps)
        {
            this._screen = screen;
            this._framesPerSecond = fps;

            this._stopSignal = new ManualResetEventSlim(false);

            // Until the first frame is encoded, GetFrontBuffer returns this zero-filled array of
            // raw size.
            this._frontBuffer = new Byte[this._screen.Bounds.Width * this._screen.Bounds.Height * 4];

            this._duplicator = new DesktopDuplicator(
                this._screen.DeviceName);
        }
        
        #region IScreenRecorder Members

        /// <summary>
        /// Runs recording routine.
        /// </summary>
        public void BeginRecording()
        {
            // The encoder and both work buffers belong to this task alone.
            Action beginCapturing = () =>
                {
                    var frameEncoder = new MotionJpegVideoEncoderWpf(this._screen.Bounds.Width, this._screen.Bounds.Height, 80);
                    var buffer = new Byte[this._screen.Bounds.Width * this._screen.Bounds.Height * 4];
                    var byteBuffer = new Byte[this._screen.Bounds.Width * this._screen.Bounds.Height * 4];
                    var time = TimeSpan.Zero;
                    var stopwatch = new Stopwatch();

                    this.RecordedLength = TimeSpan.Zero;

                    this.RecordedFrames = 0;

                    stopwatch.Start();
                    while (!this._stopSignal.Wait(time))
                    {
                        // Acquire the frame
                        try
                        {
                            // On a duplication error the duplicator reconnects. The iteration then
                            // goes on with whatever the buffer holds, so a frame is still encoded
                            // and counted.
                            this._duplicator.GetLatestFrame(buffer);
                        }
                        catch (DesktopDuplicationException)
                        {
                            // reinit duplication if access is lost
                            this._duplicator.Reconnect();
                        }
                        
                        if (this._firstFrameBuffer == null)
                        {
                            // Published only once filled, so FirstFrame never reads a blank copy.
                            var firstFrameBuffer = new Byte[buffer.Length];
                            Buffer.BlockCopy(buffer, 0, firstFrameBuffer, 0, buffer.Length);
                            this._firstFrameBuffer = firstFrameBuffer;
                        }
                        
                        bool isKeyFrame;
                        
                        int encodedSize = frameEncoder.EncodeFrame(
                            buffer, 
                            0, 
                            byteBuffer, 
                            0, 
                            out isKeyFrame);
                        
                        // A fresh array is swapped into the field, so a caller holding an earlier
                        // front buffer keeps an unchanged copy.
                        var frameBuffer = new Byte[encodedSize];
                        Buffer.BlockCopy(byteBuffer, 0, frameBuffer, 0, encodedSize);
                        this._frontBuffer = frameBuffer;

                        this.RecordedFrames++;

                        // At 30 fps, after 30 frames at 0.9 s elapsed, the loop waits 0.1 s before
                        // the next capture.
                        time = TimeSpan.FromSeconds((this.RecordedFrames / this._framesPerSecond) - stopwatch.Elapsed.TotalSeconds);

                        if (time < TimeSpan.Zero)
                        {
                            time = TimeSpan.Zero;
                        }
                        
                        this.RecordedLength = stopwatch.Elapsed;
                        // Average rate since start: 60 frames over 2000 ms gives 30.
                        this.RecordedFPS = this.RecordedFrames / this.RecordedLength.TotalMilliseconds * 1000;

                        // Handlers run on the capture thread and delay the next frame while they
                        // run.
                        this.OnRecordedFrame?.Invoke(this);
                    }
                    stopwatch.Stop();
                };

            this._capturingTask = Task.Factory.StartNew(
                beginCapturing,
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Initiates process of the recording stop.
        /// </summary>
        public void EndRecording()
        {
            // Blocks until the loop exits and requires BeginRecording to have run.
            this._stopSignal.Set();
            this._capturingTask.Wait();
        }
        
        /// <summary>
        /// Gets the latest completed frame.
        /// Frame format is 32bpp-RGB image.
        /// </summary>
        public Byte[] GetFrontBuffer()
        {
            // Holds the Motion JPEG bytes of the latest frame, or the initial raw-size zero array.
            return this._frontBuffer;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources immediately.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this._stopSignal?.Set();
                // The task is awaited before the duplicator is disposed, so capture never uses a
                // released duplicator.
                this._capturingTask?.Wait();
                
                GCHelper.DisposeIfNotNull(ref this._capturingTask);
                
                GCHelper.DisposeIfNotNull(ref this._stopSignal);

                GCHelper.DisposeIfNotNull(ref this._duplicator);

                GCHelper.DisposeIfNotNull(ref this._firstFrame);
            }
        }

        ~DXScreenRecorder()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
