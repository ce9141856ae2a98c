/*
 * Turns launch at sign-in on or off for the current user by adding or removing a value, named
 * after the application, under the registry Run key.
 */
using LansaLin.Installation;
using Microsoft.Win32;

namespace LansaLin.Helpers
{
    public static class StartupHelper
    {
        public const string ApplicationName = "LansaLin";
        public const string RegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static bool RunOnStartup
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath, true))
                {
                    // A missing key and a missing value both read as false.
                    return key?.GetValue(ApplicationName) != null;
                }
            }
        }

        public static void SetRegistryKey(bool runOnStartup)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath, true))
            {
                if (key == null) return;

                if (runOnStartup)
                {
                    // The quotes keep a path that contains spaces as a single command.
                    key.SetValue(ApplicationName, '"' + Installer.ApplicationExecutablePath + '"');
                }
                else
                {
                    // Passing false lets the delete of an absent value finish without an
                    // exception.
                    key.DeleteValue(ApplicationName, false);
                }
            }
        }
    }
}
