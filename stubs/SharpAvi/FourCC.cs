// Stands in for SharpAvi, which NuGet does not serve here: four-character codes and pixel depths.
namespace SharpAvi
{
    /// <summary>
    /// A four-character code, as AVI headers and chunk names hold them.
    /// </summary>
    public struct FourCC
    {
        internal readonly string Value;

        public FourCC(string value)
        {
            Value = value;
        }
    }

    public static class KnownFourCCs
    {
        public static class Codecs
        {
            public static readonly FourCC MotionJpeg = new FourCC("MJPG");
        }
    }

    public enum BitsPerPixel
    {
        Bpp24 = 24
    }
}
