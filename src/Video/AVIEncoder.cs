/*
 * Records frames into an AVI file at a fixed frame rate on a background task. The constructor
 * opens the writer and adds one video stream whose encoder copies each buffer through unchanged,
 * so the callback passed to BeginEncoding must return already-encoded Motion JPEG frames. The loop
 * pulls one buffer per tick and writes it as a key frame until EndEncoding or Dispose sets the
 * stop signal. The writer is closed only after the loop has finished.
 */
namespace LansaLin.Video
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;

    using LansaLin.Core.Helpers;

    using SharpAvi;
    using SharpAvi.Output;

    public class AVIEncoder : IDisposable
    {
        private IAviVideoStream _videoStream;

        private AviWriter _writer;

        private ManualResetEventSlim _stopSignal;

        private Task _encodingThread;

        public string FileName
        {
            get;
            private set;
        }

        public AVIEncoder(string fileName, int fps, Size size)
        {
            this.FileName = fileName;

            // EmitIndex1 asks SharpAvi to also write the legacy idx1 index.
            this._writer = new AviWriter(
                this.FileName)
                           {
                               FramesPerSecond  = fps,
                               EmitIndex1       = true
                           };
            var encoder = new AlreadyEncodedMotionJpegVideoEncoderWpf(size.Width, size.Height);
            this._videoStream = this._writer.AddEncodingVideoStream(
                encoder,
                true,
                size.Width,
                size.Height);
            this._videoStream.Name = "Screen";

            this._stopSignal = new ManualResetEventSlim(false);
        }

        public void BeginEncoding(Func<byte[]> bufferFunc)
        {
            // The constructor must have completed first; the loop reads the stream, writer and
            // stop signal it created.
            this._encodingThread = Task.Factory.StartNew(
                () =>
                    {
                        Int64 frames = 0;
                        var time = TimeSpan.Zero;
                        var overallWatch = new Stopwatch();
                        overallWatch.Start();

                        // Waiting on the stop signal sleeps for the computed gap, and the loop
                        // exits as soon as the signal is set.
                        while (!this._stopSignal.Wait(time))
                        {
                            // Write the frame
                            var frameBuffer = bufferFunc();
                            this._videoStream.WriteFrame(
                                true,
                                frameBuffer,
                                0,
                                frameBuffer.Length);
                            frames++;

                            // The gap is the scheduled time of the next frame minus the real
                            // elapsed time. At 10 fps, after 3 frames at 0.25 s it waits 0.05 s.
                            time = TimeSpan.FromSeconds((frames / (Double)this._writer.FramesPerSecond) - overallWatch.Elapsed.TotalSeconds);

                            // When writing falls behind schedule, the next frame is taken at once
                            // rather than dropped.
                            if (time < TimeSpan.Zero)
                            {
                                time = TimeSpan.Zero;
                            }
                        }
                        overallWatch.Stop();
                    },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Blocks until the loop exits and requires BeginEncoding to have run.
        /// </summary>
        public void EndEncoding()
        {
            this._stopSignal.Set();
            this._encodingThread.Wait();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The loop is stopped and awaited before the writer is disposed, so no frame is
                // written to a closed file.
                this._stopSignal?.Set();
                this._encodingThread?.Wait();

                GCHelper.DisposeIfNotNull(ref this._encodingThread);
                
                GCHelper.DisposeIfNotNull(ref this._writer);

                GCHelper.DisposeIfNotNull(ref this._stopSignal);
            }
        }

        ~AVIEncoder()
        {
            // From the finalizer nothing is released, since the managed objects may already be
            // gone.
            this.Dispose(disposing: false);
        }

        #endregion
    }
}
