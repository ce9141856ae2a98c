// Stands in for SharpAvi, which NuGet does not serve here: a video stream of an AVI file.
namespace SharpAvi.Output
{
    public interface IAviVideoStream
    {
        string Name { get; set; }

        /// <summary>
        /// Passes the frame through the stream's encoder and writes the result as one chunk.
        /// </summary>
        void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int length);
    }
}
