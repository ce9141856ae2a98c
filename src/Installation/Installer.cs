using System.Reflection;

namespace LansaLin.Installation
{
    public static class Installer
    {
        /// <summary>
        /// The full path of the running program's .exe.
        /// </summary>
        public static string ApplicationExecutablePath => Assembly.GetEntryAssembly().Location;
    }
}
