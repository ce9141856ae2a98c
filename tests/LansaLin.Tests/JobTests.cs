/*
 * Drives whole jobs against a capture server started in this process. A hotkey message sent
 * straight to the main form starts a screenshot or a recording, the upload's link is awaited on
 * the clipboard, and the file it serves is downloaded and checked. The static constructor starts
 * the server once on a free loopback port and points the settings at it before any test runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LansaLin.Forms;
using LansaLin.Helpers;
using LansaLin.Messaging;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>
    /// The jobs as the program joins them: hotkeys pressed on the hidden form, uploads to the
    /// capture server stand-in, links read back from the clipboard.
    /// </summary>
    public class JobTests
    {
        private static readonly HttpListener Server;

        static JobTests()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so the server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The server reports version 1.0.0, which is the figure the update-check test expects,
            // and keeps its data in a temporary folder named after the port.
            Server = CaptureServer.Program.Start(port, "test-key", new Version(1, 0, 0), Path.Combine(Path.GetTempPath(), "LansaLin.Tests.Server." + port));
            SettingsHelper.ServerUrl = $"http://127.0.0.1:{port}";
            SettingsHelper.ApiKey = "test-key";
        }

        private class TestMainForm : MainForm
        {
            public void Press(KeyBinding keyBinding)
            {
                // 0x0312 is the Windows WM_HOTKEY message; the key goes in the high word of lParam
                // and the modifiers in the low word, the layout ParseHotKey reads back.
                var message = Message.Create(Handle, 0x0312, IntPtr.Zero, (IntPtr)(((int)keyBinding.Key << 16) | (int)keyBinding.Modifiers));
                WndProc(ref message);
            }
        }

        private class TestScreenshotForm : ScreenshotForm
        {
            public TestScreenshotForm(Bitmap image)
                : base(image)
            {
            }

            /// <summary>
            /// Press, a single move and release at the target point.
            /// </summary>
            public void Drag(int fromX, int fromY, int toX, int toY)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, fromX, fromY, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
            }

            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        /// <summary>
        /// Runs the form's messages until a new link is on the clipboard, and downloads what it
        /// serves.
        /// </summary>
        private static byte[] WaitForUpload(string previousLink, TimeSpan timeout)
        {
            // Polls every 50 ms, and DoEvents runs this thread's pending messages so work the form
            // hands back to it can finish. The new link must differ from the one there before and
            // must point at the local server; if none appears before the timeout, a
            // TimeoutException is thrown.
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                Application.DoEvents();
                var link = Clipboard.GetText();
                if (link != previousLink && link.StartsWith("http://127.0.0.1"))
                {
                    using (var client = new WebClient())
                    {
                        return client.DownloadData(link);
                    }
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException("No link came back.");
        }

        [Fact]
        public void ScreenshotHotKeyPutsALinkToAPngOfTheScreenOnTheClipboard()
        {
            using (var form = new TestMainForm())
            {
                var previousLink = Clipboard.GetText();
                form.Press(SettingsHelper.ScreenshotKeyBinding);

                using (var image = Image.FromStream(new MemoryStream(WaitForUpload(previousLink, TimeSpan.FromSeconds(30)))))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid, image.RawFormat.Guid);
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, image.Size);
                }
            }
        }

        [Fact]
        public void RecordVideoHotKeyTwiceUploadsAnAviOfJpegFramesAsLongAsTheRecording()
        {
            using (var form = new TestMainForm())
            {
                var previousLink = Clipboard.GetText();
                var watch = Stopwatch.StartNew();
                form.Press(SettingsHelper.RecordVideoKeyBinding);
                // Pumps messages through the two seconds instead of sleeping, so the form keeps
                // working while it records.
                while (watch.Elapsed < TimeSpan.FromSeconds(2))
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                form.Press(SettingsHelper.RecordVideoKeyBinding);

                int headerFrames, microSecondsPerFrame, indexEntries;
                var frames = VideoTests.ReadAvi(WaitForUpload(previousLink, TimeSpan.FromSeconds(60)), out headerFrames, out microSecondsPerFrame, out indexEntries);

                // The header count and the idx1 entries must match the chunks, and each frame must
                // begin FF D8, the JPEG start marker, read little-endian as 0xD8FF. Frames times
                // frame duration must come to 1 to 2.5 seconds for a two-second recording.
                Assert.Equal(frames.Count, headerFrames);
                Assert.Equal(frames.Count, indexEntries);
                Assert.All(frames, frame => Assert.Equal(0xD8FF, BitConverter.ToUInt16(frame, 0)));
                Assert.InRange(frames.Count * microSecondsPerFrame / 1e6, 1.0, 2.5);
            }
        }

        [Fact]
        public void SelectionIsDrawnMovedAndResizedAndOnlyItIsAccepted()
        {
            using (var image = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height))
            using (var form = new TestScreenshotForm(image))
            {
                // Enter with nothing selected accepts nothing.
                form.Press(Keys.Enter);
                Assert.Null(form.SelectedImage);

                // Dragging up and left from (300,250) to (100,100) gives a normalised 200 by 150
                // selection. A drag from (150,150), inside it, moves it by (20,10), and a drag
                // from (320,200), on its new right edge at 120+200, widens it by 20.
                form.Drag(300, 250, 100, 100);
                Assert.Equal(new Rectangle(100, 100, 200, 150), form.Selection);
                form.Drag(150, 150, 170, 160);
                Assert.Equal(new Rectangle(120, 110, 200, 150), form.Selection);
                form.Drag(320, 200, 340, 200);
                Assert.Equal(new Rectangle(120, 110, 220, 150), form.Selection);

                form.Press(Keys.Enter);
                using (var selected = form.SelectedImage)
                {
                    Assert.Equal(new Size(220, 150), selected.Size);
                }
            }
        }

        [Fact]
        public void UpdateCheckOffersOnlyANewerVersion()
        {
            var older = RequestHelper.CheckForUpdates(new Version(0, 9));
            // The server was started as 1.0.0, so 0.9 is offered the update and the assembly's own
            // version gets 204 No Content.
            var current = RequestHelper.CheckForUpdates(typeof(MainForm).Assembly.GetName().Version);

            Assert.Equal(HttpStatusCode.OK, older.StatusCode);
            Assert.Equal("Version 1.0.0 is available", older.Content);
            Assert.Equal(HttpStatusCode.NoContent, current.StatusCode);
        }
    }
}
