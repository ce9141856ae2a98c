/*
 * Tests the video path: the AVI encoder fed a fixed JPEG, the multi-threaded screen recorder's
 * frame rate, and the recording form's length text. ReadAvi, which the hotkey recording test also
 * uses, parses an AVI by searching its bytes as text, so it checks counts and chunk layout without
 * a full RIFF parser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LansaLin.Forms;
using LansaLin.Video;
using SharpAvi.Codecs;
using Xunit;

namespace LansaLin.Tests
{
    public class VideoTests
    {
        /// <summary>
        /// Reads an AVI file: the frame count and frame duration its avih header gives, the number
        /// of idx1 entries, and the frames of its movi list.
        /// </summary>
        internal static List<byte[]> ReadAvi(byte[] avi, out int headerFrames, out int microSecondsPerFrame, out int indexEntries)
        {
            Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            // ASCII decoding gives one character per byte, bytes over 127 included, so string
            // indexes equal byte offsets; each IndexOf finds only the first occurrence.
            var text = Encoding.ASCII.GetString(avi);
            var avih = text.IndexOf("avih", StringComparison.Ordinal);
            // avih+8 skips the chunk name and size to reach the microseconds per frame; the total
            // frame count sits four fields later, at +24.
            microSecondsPerFrame = BitConverter.ToInt32(avi, avih + 8);
            headerFrames = BitConverter.ToInt32(avi, avih + 24);
            var idx1 = text.IndexOf("idx1", StringComparison.Ordinal);
            // idx1 holds 16 bytes per entry, and -1 marks a file without one.
            indexEntries = idx1 < 0 ? -1 : BitConverter.ToInt32(avi, idx1 + 4) / 16;

            var frames = new List<byte[]>();
            // Without idx1 the bound is -1, so no frames are read.
            for (var position = text.IndexOf("movi", StringComparison.Ordinal) + 4; position < idx1; )
            {
                Assert.Equal("00dc", text.Substring(position, 4));
                var length = BitConverter.ToInt32(avi, position + 4);
                var frame = new byte[length];
                Array.Copy(avi, position + 8, frame, 0, length);
                frames.Add(frame);
                // Each chunk is 8 header bytes plus its data padded to an even length, so a 5-byte
                // frame advances the position by 8+5+1 = 14.
                position += 8 + length + length % 2;
            }

            return frames;
        }

        [Fact]
        public void AviEncoderWritesItsFramesIntoTheHeaderAndIndex()
        {
            var fileName = Path.GetTempFileName();
            var raw = new byte[64 * 48 * 4];
            var jpeg = new byte[raw.Length + 1024];
            bool isKeyFrame;
            // One blank 64x48 frame at 4 bytes a pixel is JPEG-encoded once, and every written
            // frame must equal those bytes.
            var jpegLength = new MotionJpegVideoEncoderWpf(64, 48, 80).EncodeFrame(raw, 0, jpeg, 0, out isKeyFrame);
            Array.Resize(ref jpeg, jpegLength);

            using (var encoder = new AVIEncoder(fileName, 20, new Size(64, 48)))
            {
                encoder.BeginEncoding(() => jpeg);
                Thread.Sleep(500);
                encoder.EndEncoding();
            }

            int headerFrames, microSecondsPerFrame, indexEntries;
            var frames = ReadAvi(File.ReadAllBytes(fileName), out headerFrames, out microSecondsPerFrame, out indexEntries);
            // 20 fps for 500 ms is about 10 frames, allowed 5 to 15, and 1e6/20 gives the 50000 µs
            // frame duration.
            Assert.InRange(frames.Count, 5, 15);
            Assert.Equal(frames.Count, headerFrames);
            Assert.Equal(frames.Count, indexEntries);
            Assert.Equal(50000, microSecondsPerFrame);
            Assert.All(frames, frame => Assert.Equal(jpeg, frame));
        }

        [Fact]
        public void GdiRecorderWithFourThreadsCapturesAtAboutItsFrameRate()
        {
            // A recorder disposed before it ever recorded, as when the AVI file can't be made.
            new GDIScreenRecorder(Screen.PrimaryScreen, 20, 4).Dispose();

            using (var recorder = new GDIScreenRecorder(Screen.PrimaryScreen, 20, 4))
            {
                var watch = Stopwatch.StartNew();
                recorder.BeginRecording();
                Thread.Sleep(2000);
                recorder.EndRecording();

                // One thread's pace alone, 5 frames a second, would fail this.
                Assert.InRange(recorder.RecordedFrames / watch.Elapsed.TotalSeconds, 9, 30);
                // The front buffer must hold a JPEG, starting FF D8.
                Assert.Equal(0xD8FF, BitConverter.ToUInt16(recorder.GetFrontBuffer(), 0));
            }
        }

        [Fact]
        public void RecordingLengthOverAnHourKeepsItsHoursAndFitsBetweenTheDividers()
        {
            using (var form = new RecordingForm { RecordedLength = new TimeSpan(0, 1, 2, 3, 450) })
            using (var font = new Font("Hack", 8))
            using (var graphics = form.CreateGraphics())
            {
                // 1 h 2 min 3.45 s keeps its hour and shows hundredths; the measured width in Hack
                // 8 must not exceed 120 pixels, 195 minus 75.
                Assert.Equal("Length: 1:02:03.45", form.LengthText);
                Assert.InRange(graphics.MeasureString(form.LengthText, font).Width, 0, 195 - 75);
            }
        }
    }
}
