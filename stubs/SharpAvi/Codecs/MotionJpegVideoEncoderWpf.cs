// Stands in for SharpAvi, which NuGet does not serve here. WPF does not run on Mono, so the
// frames are compressed to JPEG through System.Drawing instead.
namespace SharpAvi.Codecs
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Encodes 32 bpp frames, top row first and width * 4 bytes a row, into JPEG images.
    /// </summary>
    public class MotionJpegVideoEncoderWpf : IVideoEncoder
    {
        private static readonly ImageCodecInfo JpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

        private readonly int _width;
        private readonly int _height;
        private readonly EncoderParameters _parameters;

        public MotionJpegVideoEncoderWpf(int width, int height, int quality)
        {
            _width = width;
            _height = height;
            _parameters = new EncoderParameters(1);
            _parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
        }

        public FourCC Codec => KnownFourCCs.Codecs.MotionJpeg;

        public BitsPerPixel BitsPerPixel => BitsPerPixel.Bpp24;

        public int MaxEncodedSize => _width * _height * 4 + 1024;

        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            using (var bitmap = new Bitmap(_width, _height, PixelFormat.Format32bppRgb))
            using (var stream = new MemoryStream())
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                Marshal.Copy(source, srcOffset, data.Scan0, _width * _height * 4);
                bitmap.UnlockBits(data);

                bitmap.Save(stream, JpegCodec, _parameters);
                isKeyFrame = true;
                var length = (int)stream.Length;
                Array.Copy(stream.GetBuffer(), 0, destination, destOffset, length);
                return length;
            }
        }
    }
}
