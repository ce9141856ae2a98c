using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LansaLin.Core.Helpers;
using LansaLin.Extensions;
using LansaLin.Helpers;
using LansaLin.Messaging;
using LansaLin.Threading;
using LansaLin.Video;

namespace LansaLin.Forms
{
    /// <summary>
    /// Never shown: its window receives the global hotkeys, and it owns the tray icon and the
    /// worker that runs one job at a time.
    /// </summary>
    public class MainForm : Form
    {
        private const int WM_HOTKEY = 0x0312;
        private const int RecordingFramesPerSecond = 20;
        private const int RecordingThreads = 4;

        private readonly Version _version = Assembly.GetExecutingAssembly().GetName().Version;

        private SynchronousWorker _worker = new SynchronousWorker();
        private GlobalHotKey[] _hotKeys;
        private NotifyIcon _notifyIcon;
        private ManualResetEventSlim _stopRecording;

        public MainForm()
        {
            _hotKeys = new[]
            {
                new GlobalHotKey(Handle, SettingsHelper.ScreenshotKeyBinding),
                new GlobalHotKey(Handle, SettingsHelper.ScreenshotAndModifyKeyBinding),
                new GlobalHotKey(Handle, SettingsHelper.RecordVideoKeyBinding)
            };

            var runOnStartupItem = new MenuItem("Run on startup", (sender, e) =>
            {
                var item = (MenuItem)sender;
                item.Checked = !item.Checked;
                StartupHelper.SetRegistryKey(item.Checked);
            }) { Checked = StartupHelper.RunOnStartup };

            _notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "LansaLin",
                ContextMenu = new ContextMenu(new[] { runOnStartupItem, new MenuItem("Exit", (sender, e) => Application.Exit()) }),
                Visible = true
            };

            Task.Run(() => CheckForUpdates());
        }

        private void CheckForUpdates()
        {
            var response = RequestHelper.CheckForUpdates(_version);
            if (response.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(response.Content))
                MessageBox.Show(response.Content, "LansaLin");
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                var hotKey = GlobalHotKey.ParseHotKey(m);

                if (IsPressed(hotKey, SettingsHelper.ScreenshotKeyBinding))
                    _worker.TryQueueWorkAsync(Screenshot);
                else if (IsPressed(hotKey, SettingsHelper.ScreenshotAndModifyKeyBinding))
                    _worker.TryQueueWorkAsync(ScreenshotAndModify);
                else if (IsPressed(hotKey, SettingsHelper.RecordVideoKeyBinding))
                {
                    var stopRecording = _stopRecording;
                    if (stopRecording != null)
                        stopRecording.Set();
                    else
                        _worker.TryQueueWorkAsync(RecordVideo, true);
                }
            }

            base.WndProc(ref m);
        }

        private static bool IsPressed(PressedHotKey hotKey, KeyBinding keyBinding)
        {
            return hotKey.Keys == keyBinding.Key && hotKey.Modifiers == keyBinding.Modifiers;
        }

        private void Screenshot()
        {
            using (var image = ScreenHelper.CaptureScreen())
            {
                SendImage(image);
            }
        }

        private void ScreenshotAndModify()
        {
            using (var image = ScreenHelper.CaptureScreen())
            {
                Bitmap selectedImage = null;
                this.Invoke(new Action(() =>
                {
                    using (var form = new ScreenshotForm(image))
                    {
                        form.ShowDialog();
                        selectedImage = form.SelectedImage;
                    }
                }));

                if (selectedImage == null)
                    return;

                using (selectedImage)
                {
                    SendImage(selectedImage);
                }
            }
        }

        /// <summary>
        /// Records the screen under the cursor until the RecordVideo hotkey is pressed again, then
        /// sends the AVI.
        /// </summary>
        private void RecordVideo()
        {
            var stopRecording = _stopRecording = new ManualResetEventSlim(false);
            var screen = Screen.FromPoint(CursorHelper.GetCursorPosition());
            var fileName = Path.Combine(AppDataHelper.TempFolderPath, Guid.NewGuid() + ".avi");
            RecordingForm form = null;
            ResponseInfo response;
            try
            {
                this.Invoke(new Action(() =>
                {
                    form = new RecordingForm { Location = screen.Bounds.Location, State = RecordVideoState.Recording };
                    form.Show();
                }));

                var recorder = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2)
                    ? new DXScreenRecorder(screen, RecordingFramesPerSecond)
                    : (IScreenRecorder)new GDIScreenRecorder(screen, RecordingFramesPerSecond, RecordingThreads);
                using (recorder)
                using (var encoder = new AVIEncoder(fileName, RecordingFramesPerSecond, screen.Bounds.Size))
                {
                    var encoding = 0;
                    recorder.OnRecordedFrame += r =>
                    {
                        form.RecordedFPS = r.RecordedFPS;
                        form.RecordedLength = r.RecordedLength;

                        // The front buffer holds no JPEG until the first frame is captured.
                        if (Interlocked.Exchange(ref encoding, 1) == 0)
                            encoder.BeginEncoding(recorder.GetFrontBuffer);
                    };
                    recorder.BeginRecording();
                    stopRecording.Wait();

                    form.State = RecordVideoState.Encoding;
                    recorder.EndRecording();
                }

                form.State = RecordVideoState.Sending;
                response = RequestHelper.SendImage(_version, new ProcessedFile { Content = File.ReadAllBytes(fileName), ContentType = "video/avi" });
            }
            finally
            {
                // Also after a failure, so the next press records again.
                _stopRecording = null;
                if (form != null)
                    this.Invoke(new Action(form.Close));
            }

            HandleResponse(response);
        }

        private void SendImage(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                HandleResponse(RequestHelper.SendImage(_version, new ProcessedFile { Content = stream.ToArray(), ContentType = "image/png" }));
            }
        }

        /// <summary>
        /// Puts the link the server answers on the clipboard, or shows why the upload failed.
        /// </summary>
        private void HandleResponse(ResponseInfo response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
                this.InvokeIfRequired(() => Clipboard.SetText(response.Content));
            else
                MessageBox.Show($"The server answered {(int)response.StatusCode} ({response.StatusCode}).{Environment.NewLine}{response.ErrorMessage ?? response.Content}", "LansaLin - Error");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var hotKey in _hotKeys)
                {
                    hotKey.Dispose();
                }

                GCHelper.DisposeIfNotNull(ref _worker);
                GCHelper.DisposeIfNotNull(ref _notifyIcon);
            }

            base.Dispose(disposing);
        }
    }
}
