/*
 * Holds connection and key-binding settings. Each group is kept in its own JSON file through
 * AppDataHelper and is cached in a static field on the first get or set. Each setter first makes
 * sure its group is loaded, changes one property on the cached object, and writes the whole group
 * back. The cache is never reread, so edits made to the files on disk after first use are ignored
 * until the process restarts.
 */
using LansaLin.Messaging;

namespace LansaLin.Helpers
{
    public static class SettingsHelper
    {
        public const string ConnectionSettingsFileName = "connectionSettings.json";
        public const string KeyBindingSettingsFileName = "keyBindingSettings.json";

        private static ConnectionSettings _connectionSettings;
        private static KeyBindingSettings _keyBindingSettings;

        /// <summary>
        /// GetData returns a serialized copy of this object, so setters that change the cache leave
        /// these defaults as written. The API key starts empty.
        /// </summary>
        public static readonly ConnectionSettings DefaultConnectionSettings = new ConnectionSettings
                                                                              {
                                                                                  ApiKey = string.Empty,
                                                                                  ServerUrl = "http://capture.example"
                                                                              };

        /// <summary>
        /// All three defaults use Ctrl and Shift with a digit key: 2, 4 and 5.
        /// </summary>
        public static readonly KeyBindingSettings DefaultKeyBindingSettings = new KeyBindingSettings
                                                                              {
                                                                                  Screenshot = new KeyBinding
                                                                                               {
                                                                                                   Key = System.Windows.Forms.Keys.D2,
                                                                                                   Modifiers = KeyModifier.Control | KeyModifier.Shift
                                                                                               },
                                                                                  ScreenshotAndModify = new KeyBinding
                                                                                                        {
                                                                                                            Key = System.Windows.Forms.Keys.D4,
                                                                                                            Modifiers = KeyModifier.Control | KeyModifier.Shift
                                                                                                        },
                                                                                  RecordVideo = new KeyBinding
                                                                                                {
                                                                                                    Key = System.Windows.Forms.Keys.D5,
                                                                                                    Modifiers = KeyModifier.Control | KeyModifier.Shift
                                                                                                }
                                                                              };

        public static string ServerUrl
        {
            get
            {
                if (_connectionSettings == null)
                {
                    // A missing file yields a copy of the defaults, while a malformed one throws
                    // from here.
                    _connectionSettings = AppDataHelper.GetData(ConnectionSettingsFileName, DefaultConnectionSettings);
                }

                // Unlike the key-binding getters there is no per-field fallback, so a file without
                // ServerUrl returns null.
                return _connectionSettings.ServerUrl;
            }

            set
            {
                // The group is loaded before assigning so that ApiKey keeps its stored value when
                // the whole object is written back.
                _connectionSettings = _connectionSettings ?? AppDataHelper.GetData(ConnectionSettingsFileName, DefaultConnectionSettings);
                _connectionSettings.ServerUrl = value;
                AppDataHelper.SetData(ConnectionSettingsFileName, _connectionSettings);
            }
        }

        public static string ApiKey
        {
            get
            {
                if (_connectionSettings == null)
                {
                    _connectionSettings = AppDataHelper.GetData(ConnectionSettingsFileName, DefaultConnectionSettings);
                }

                return _connectionSettings.ApiKey;
            }

            set
            {
                _connectionSettings = _connectionSettings ?? AppDataHelper.GetData(ConnectionSettingsFileName, DefaultConnectionSettings);
                _connectionSettings.ApiKey = value;
                AppDataHelper.SetData(ConnectionSettingsFileName, _connectionSettings);
            }
        }

        public static KeyBinding ScreenshotKeyBinding
        {
            get
            {
                if (_keyBindingSettings == null)
                {
                    _keyBindingSettings = AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                }

                // A file where this entry is missing or null falls back to the default binding,
                // and that fallback is not saved.
                return _keyBindingSettings.Screenshot ?? DefaultKeyBindingSettings.Screenshot;
            }

            // Every key binding setter rewrites the full file.
            set
            {
                _keyBindingSettings = _keyBindingSettings ?? AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                _keyBindingSettings.Screenshot = value;
                AppDataHelper.SetData(KeyBindingSettingsFileName, _keyBindingSettings);
            }
        }

        public static KeyBinding ScreenshotAndModifyKeyBinding
        {
            get
            {
                if (_keyBindingSettings == null)
                {
                    _keyBindingSettings = AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                }

                return _keyBindingSettings.ScreenshotAndModify ?? DefaultKeyBindingSettings.ScreenshotAndModify;
            }

            set
            {
                _keyBindingSettings = _keyBindingSettings ?? AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                _keyBindingSettings.ScreenshotAndModify = value;
                AppDataHelper.SetData(KeyBindingSettingsFileName, _keyBindingSettings);
            }
        }

        public static KeyBinding RecordVideoKeyBinding
        {
            get
            {
                if (_keyBindingSettings == null)
                {
                    _keyBindingSettings = AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                }

                return _keyBindingSettings.RecordVideo ?? DefaultKeyBindingSettings.RecordVideo;
            }

            set
            {
                _keyBindingSettings = _keyBindingSettings ?? AppDataHelper.GetData(KeyBindingSettingsFileName, DefaultKeyBindingSettings);
                _keyBindingSettings.RecordVideo = value;
                AppDataHelper.SetData(KeyBindingSettingsFileName, _keyBindingSettings);
            }
        }
    }

    /// <summary>
    /// Json.NET uses these property names as the file's keys, so renaming one makes existing files
    /// load that property as null.
    /// </summary>
    public class ConnectionSettings
    {
        public string ServerUrl { get; set; }

        public string ApiKey { get; set; }
    }

    /// <summary>
    /// Same shape rule: a renamed property loads as null and the getter falls back to its default.
    /// </summary>
    public class KeyBindingSettings
    {
        public KeyBinding Screenshot { get; set; }

        public KeyBinding ScreenshotAndModify { get; set; }

        public KeyBinding RecordVideo { get; set; }
    }
}
