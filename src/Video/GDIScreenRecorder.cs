/*
 * Captures one screen with GDI screen copies, spread over one to four long-running tasks. Each
 * task paces itself at fps ÷ threads and starts one frame interval after the previous one, so
 * together they aim at the full rate. A barrier makes all tasks start their delays together. Each
 * task grabs the screen, draws the cursor, reads the raw pixels and encodes them to Motion JPEG.
 * It then publishes the bytes as the front buffer. The shared frame count and the first-frame
 * bitmap are updated under a lock, and the stop signal ends every task.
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
    using LansaLin.Helpers;

    using SharpAvi.Codecs;

    /// <summary>
    /// Represents routines for capturing screen and flushing it into RAM.
    /// </summary>
    public class GDIScreenRecorder : IScreenRecorder
    {
        private Screen _screen;
        private Task[] _capturingTasks;
        private Barrier _syncStart;
        private ManualResetEventSlim _stopSignal;
        private Int32 _threadCount;
        /// <summary>
        /// With 30 fps and 3 threads, each thread runs at 10 fps, and starts are 1/30 s apart.
        /// </summary>
        private Double _framesPerThread, _frameInterval;
        private Byte[] _frontBuffer;
        private readonly Object _frameLock = new Object();

        public event OnRecordedFrame OnRecordedFrame;

        public Double RecordedFPS { get; private set; }
        
        public TimeSpan RecordedLength { get; private set; }

        public Int32 RecordedFrames { get; private set; }

        public Bitmap FirstFrame { get; private set; }

        public GDIScreenRecorder(
            Screen screen,
            Int32 fps,
            Int32 threads)
        {
            // Outside 1 to 4 an ArgumentOutOfRangeException is thrown before any field is set.
            if (threads < 1 || threads > 4)
            {
                throw new ArgumentOutOfRangeException("threads");
            }

            this._screen = screen;
            
            this._framesPerThread = (Double)fps / threads;
            this._frameInterval = 1.0 / fps;
            // The participant count equals the thread count, so every task must reach
            // SignalAndWait before any of them proceeds.
            this._syncStart = new Barrier(threads);
            this._stopSignal = new ManualResetEventSlim(false);
            this._threadCount = threads;
            this._frontBuffer = new Byte[this._screen.Bounds.Width * this._screen.Bounds.Height * 4];
            this._capturingTasks = new Task[threads];
        }
        
        #region IScreenRecorder Members

        /// <summary>
        /// Runs recording routine.
        /// </summary>
        public void BeginRecording()
        {
            Action<Double> beginCapturing = (Double initialDelay) =>
                {
                    var frameEncoder = new MotionJpegVideoEncoderWpf(this._screen.Bounds.Width, this._screen.Bounds.Height, 80);
                    // Each task has its own bitmap and Graphics, released when its loop ends.
                    using (var captureBitmap = new Bitmap(this._screen.Bounds.Width, this._screen.Bounds.Height))
                    using (var captureGraphics = Graphics.FromImage(captureBitmap))
                    {
                        var buffer = new Byte[this._screen.Bounds.Width * this._screen.Bounds.Height * 4];
                        var byteBuffer = new Byte[frameEncoder.MaxEncodedSize];
                        var time = TimeSpan.Zero;
                        var stopwatch = new Stopwatch();
                        // Frames of this thread alone, which paces itself at fps / threads.
                        var threadFrames = 0;

                        // Every task resets before the barrier, so no reset can undo an increment
                        // made after capture starts.
                        this.RecordedLength = TimeSpan.Zero;

                        this.RecordedFrames = 0;

                        this._syncStart.SignalAndWait();
                        // Thread i waits i × frameInterval. With 3 threads at 30 fps, the delays
                        // are 0, 1/30 and 2/30 s. If stop is signalled during the delay, the
                        // thread ends without capturing.
                        if (this._stopSignal.Wait(TimeSpan.FromSeconds(initialDelay)))
                        {// initial delay happend to be too long
                            return;
                        }

                        stopwatch.Start();
                        while (!this._stopSignal.Wait(time))
                        {
                            captureGraphics.CopyFromScreen(
                                this._screen.Bounds.X, 
                                this._screen.Bounds.Y, 
                                0, 
                                0, 
                                this._screen.Bounds.Size, 
                                CopyPixelOperation.SourceCopy);
                            
                            // The cursor is drawn onto the captured image before the pixels are
                            // read, so encoded frames include it.
                            CursorHelper.DrawCursor(this._screen.Bounds, captureGraphics);
                            
                            // The pixels are copied out as 32bpp into the raw buffer that the
                            // encoder reads.
                            var bmpData = captureBitmap.LockBits(
                                new Rectangle(Point.Empty, this._screen.Bounds.Size), 
                                ImageLockMode.ReadOnly, 
                                PixelFormat.Format32bppRgb);
                            Marshal.Copy(
                                bmpData.Scan0, 
                                buffer, 
                                0, 
                                buffer.Length);
                            captureBitmap.UnlockBits(bmpData);

                            bool isKeyFrame;
                            
                            int encodedSize = frameEncoder.EncodeFrame(
                                buffer, 
                                0, 
                                byteBuffer, 
                                0, 
                                out isKeyFrame);
                            
                            // Each frame publishes a new array rather than reusing one.
                            this._frontBuffer = new Byte[encodedSize];
                            Buffer.BlockCopy(byteBuffer, 0, this._frontBuffer, 0, encodedSize);

                            // The threads share the frame count and the first frame.
                            lock (this._frameLock)
                            {
                                this.RecordedFrames++;
                                threadFrames++;

                                if (this.FirstFrame == null)
                                {
                                    // The bitmap is copied because captureBitmap is disposed when
                                    // its task ends.
                                    this.FirstFrame = new Bitmap(captureBitmap);
                                }
                            }

                            // Pacing uses only this thread's count. At 10 fps per thread, after 5
                            // frames at 0.45 s it waits 0.05 s.
                            time = TimeSpan.FromSeconds((threadFrames / this._framesPerThread) - stopwatch.Elapsed.TotalSeconds);
                            if (time < TimeSpan.Zero)
                            {
                                time = TimeSpan.Zero;
                            }

                            this.RecordedLength = stopwatch.Elapsed;

                            // The rate divides the frames counted by all threads by this thread's
                            // elapsed time.
                            this.RecordedFPS = this.RecordedFrames / this.RecordedLength.TotalMilliseconds * 1000;

                            this.OnRecordedFrame?.Invoke(this);
                        }
                        stopwatch.Stop();
                    }
                };

            for (var i = 0; i < this._threadCount; i++)
            {
                // A per-iteration local gives each lambda its own delay value.
                var initialDelay = i * this._frameInterval;
                this._capturingTasks[i] = Task.Factory.StartNew(
                    () => beginCapturing(initialDelay),
                    TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Initiates process of the recording stop.
        /// </summary>
        public void EndRecording()
        {
            this._stopSignal.Set();
            // Blocks until every task has returned, including those that quit during their initial
            // delay.
            Task.WaitAll(this._capturingTasks);
        }
        
        /// <summary>
        /// Gets the latest completed frame.
        /// Frame format is 32bpp-RGB image.
        /// </summary>
        public Byte[] GetFrontBuffer()
        {
            // Holds the Motion JPEG bytes of the latest frame from any thread, or the initial zero
            // array.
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
                if (this._capturingTasks != null)
                {
                    foreach (var task in this._capturingTasks)
                    {
                        // Each task is waited before disposal; the barrier and stop signal are
                        // disposed only after every thread has finished with them.
                        // A slot is null when BeginRecording never ran.
                        task?.Wait();
                        task?.Dispose();
                    }
                    // The field is cleared, so a repeated Dispose skips the loop.
                    this._capturingTasks = null;
                }
                
                GCHelper.DisposeIfNotNull(ref this._syncStart);
                
                GCHelper.DisposeIfNotNull(ref this._stopSignal);

                // The first-frame copy belongs to this recorder, so it is released here.
                this.FirstFrame?.Dispose();
            }
        }

        ~GDIScreenRecorder()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
