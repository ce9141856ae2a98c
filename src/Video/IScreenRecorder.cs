namespace LansaLin.Video
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Raised after each captured frame, on the capturing thread.
    /// </summary>
    public delegate void OnRecordedFrame(IScreenRecorder recorder);

    /// <summary>
    /// Captures a screen into JPEG frames kept in memory.
    /// </summary>
    public interface IScreenRecorder : IDisposable
    {
        event OnRecordedFrame OnRecordedFrame;

        Double RecordedFPS { get; }

        TimeSpan RecordedLength { get; }

        Int32 RecordedFrames { get; }

        Bitmap FirstFrame { get; }

        void BeginRecording();

        void EndRecording();

        Byte[] GetFrontBuffer();
    }
}
