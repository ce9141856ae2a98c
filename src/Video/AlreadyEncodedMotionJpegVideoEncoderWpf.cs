namespace LansaLin.Video
{
    using System;

    using SharpAvi;
    using SharpAvi.Codecs;

    /// <summary>
    /// Pass-through encoder for frames that are already encoded with Motion JPEG codec.
    /// </summary>
    public class AlreadyEncodedMotionJpegVideoEncoderWpf : IVideoEncoder
    {
        /// <summary>
        /// Frame size is kept only to bound the output buffer in MaxEncodedSize.
        /// </summary>
        private readonly int _width;
        private readonly int _height;

        public FourCC Codec
        {
            get { return KnownFourCCs.Codecs.MotionJpeg; }
        }

        public BitsPerPixel BitsPerPixel
        {
            get { return BitsPerPixel.Bpp24; }
        }

        /// <summary>
        /// Constructs new instance of JPEG video encoder.
        /// </summary>
        /// <param name="width">Frame width.</param>
        /// <param name="height">Frame height.</param>
        public AlreadyEncodedMotionJpegVideoEncoderWpf(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int MaxEncodedSize
        {
            // Four bytes per pixel with a 1024-byte floor, e.g. 1920x1080 gives 8,294,400 bytes.
            get { return Math.Max(_width * _height * 4, 1024); }
        }

        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            // Frames arrive already JPEG-compressed, so the bytes pass through unchanged and every
            // frame is a key frame.
            Buffer.BlockCopy(source, srcOffset, destination, destOffset, source.Length);
            isKeyFrame = true;
            return source.Length;
        }
    }
}
