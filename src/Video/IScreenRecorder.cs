namespace LansaLin.Video
{
    using System;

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

        void BeginRecording();

        void EndRecording();

        Byte[] GetFrontBuffer();
    }
}
