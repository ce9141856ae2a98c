// Stands in for SharpAvi, which NuGet does not serve here: the encoder a video stream writes through.
namespace SharpAvi.Codecs
{
    public interface IVideoEncoder
    {
        FourCC Codec { get; }

        BitsPerPixel BitsPerPixel { get; }

        int MaxEncodedSize { get; }

        int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame);
    }
}
