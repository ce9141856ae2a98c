// Stands in for SharpAvi, which NuGet does not serve here: writes a RIFF AVI file with one
// encoded video stream, its frames in the movi list and, when EmitIndex1 is set, an idx1 index.
namespace SharpAvi.Output
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using SharpAvi.Codecs;

    public class AviWriter : IDisposable
    {
        private const int KeyFrameFlag = 0x10;

        private readonly BinaryWriter _writer;
        private readonly List<int[]> _index = new List<int[]>();
        private EncodingVideoStream _stream;
        private long _totalFramesPosition, _lengthPosition, _moviPosition;

        public AviWriter(string fileName)
        {
            _writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
        }

        /// <summary>
        /// An int here, unlike SharpAvi, where the frame rate is a decimal and may be fractional.
        /// </summary>
        public int FramesPerSecond { get; set; }

        public bool EmitIndex1 { get; set; }

        /// <summary>
        /// The ownsEncoder argument is ignored and a second call replaces the stream, unlike
        /// SharpAvi, which disposes an owned encoder with the writer and lets one file hold several
        /// streams.
        /// </summary>
        public IAviVideoStream AddEncodingVideoStream(IVideoEncoder encoder, bool ownsEncoder, int width, int height)
        {
            return _stream = new EncodingVideoStream(this, encoder, width, height);
        }

        private void WriteFourCC(string value)
        {
            _writer.Write(Encoding.ASCII.GetBytes(value));
        }

        private long BeginList(string type, string name)
        {
            WriteFourCC(type);
            _writer.Write(0);
            var start = _writer.BaseStream.Position;
            WriteFourCC(name);
            return start;
        }

        private void EndList(long start)
        {
            var end = _writer.BaseStream.Position;
            _writer.Seek((int)start - 4, SeekOrigin.Begin);
            _writer.Write((int)(end - start));
            _writer.Seek((int)end, SeekOrigin.Begin);
        }

        /// <summary>
        /// Writes the headers once, before the first frame; the frame counts are filled in on
        /// Dispose.
        /// </summary>
        private void WriteHeaders()
        {
            var encoder = _stream.Encoder;
            var name = Encoding.ASCII.GetBytes((_stream.Name ?? string.Empty) + "\0");

            // Everything goes into this one RIFF list with no OpenDML indx chunks, unlike
            // SharpAvi, which writes OpenDML indexes and continues large files in further AVIX
            // lists.
            BeginList("RIFF", "AVI ");
            var hdrl = BeginList("LIST", "hdrl");

            WriteFourCC("avih");
            _writer.Write(56);
            _writer.Write(1000000 / FramesPerSecond);
            _writer.Write(encoder.MaxEncodedSize * FramesPerSecond);
            _writer.Write(0);
            _writer.Write(EmitIndex1 ? KeyFrameFlag : 0);
            _totalFramesPosition = _writer.BaseStream.Position;
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(1);
            _writer.Write(encoder.MaxEncodedSize);
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height);
            _writer.Write(new byte[16]);

            var strl = BeginList("LIST", "strl");
            WriteFourCC("strh");
            _writer.Write(56);
            WriteFourCC("vids");
            WriteFourCC(encoder.Codec.Value);
            _writer.Write(new byte[12]);
            _writer.Write(1);
            _writer.Write(FramesPerSecond);
            _writer.Write(0);
            _lengthPosition = _writer.BaseStream.Position;
            _writer.Write(0);
            _writer.Write(encoder.MaxEncodedSize);
            _writer.Write(-1);
            _writer.Write(0);
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)_stream.Width);
            _writer.Write((short)_stream.Height);

            WriteFourCC("strf");
            _writer.Write(40);
            _writer.Write(40);
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height);
            _writer.Write((short)1);
            _writer.Write((short)encoder.BitsPerPixel);
            WriteFourCC(encoder.Codec.Value);
            _writer.Write(_stream.Width * _stream.Height * (int)encoder.BitsPerPixel / 8);
            _writer.Write(new byte[16]);

            WriteFourCC("strn");
            _writer.Write(name.Length);
            _writer.Write(name);
            if (name.Length % 2 == 1) _writer.Write((byte)0);
            EndList(strl);
            EndList(hdrl);

            _moviPosition = BeginList("LIST", "movi");
        }

        private void WriteFrame(bool isKeyFrame, byte[] data, int length)
        {
            if (_moviPosition == 0) WriteHeaders();

            _index.Add(new[] { isKeyFrame ? KeyFrameFlag : 0, (int)(_writer.BaseStream.Position - _moviPosition), length });
            WriteFourCC("00dc");
            _writer.Write(length);
            _writer.Write(data, 0, length);
            if (length % 2 == 1) _writer.Write((byte)0);
        }

        public void Dispose()
        {
            if (_moviPosition == 0) WriteHeaders();

            EndList(_moviPosition);
            if (EmitIndex1)
            {
                WriteFourCC("idx1");
                _writer.Write(_index.Count * 16);
                foreach (var entry in _index)
                {
                    WriteFourCC("00dc");
                    _writer.Write(entry[0]);
                    _writer.Write(entry[1]);
                    _writer.Write(entry[2]);
                }
            }
            EndList(8);

            _writer.Seek((int)_totalFramesPosition, SeekOrigin.Begin);
            _writer.Write(_index.Count);
            _writer.Seek((int)_lengthPosition, SeekOrigin.Begin);
            _writer.Write(_index.Count);
            _writer.Dispose();
        }

        private class EncodingVideoStream : IAviVideoStream
        {
            private readonly AviWriter _owner;
            private readonly byte[] _buffer;

            public EncodingVideoStream(AviWriter owner, IVideoEncoder encoder, int width, int height)
            {
                _owner = owner;
                _buffer = new byte[encoder.MaxEncodedSize];
                Encoder = encoder;
                Width = width;
                Height = height;
            }

            public IVideoEncoder Encoder { get; }

            public int Width { get; }

            public int Height { get; }

            public string Name { get; set; }

            public void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int length)
            {
                var encodedLength = Encoder.EncodeFrame(frameData, startIndex, _buffer, 0, out isKeyFrame);
                _owner.WriteFrame(isKeyFrame, _buffer, encodedLength);
            }
        }
    }
}
