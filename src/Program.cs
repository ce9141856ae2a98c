using System;
using System.IO;
using System.Windows.Forms;
using LansaLin.Forms;
using LansaLin.Helpers;
using LansaLin.Threading;

namespace LansaLin
{
    public static class Program
    {
        public const string LockFileName = "LansaLin.lock";

        /// <summary>
        /// Runs one instance in the tray: a second start finds the lock taken and exits at once.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            using (var fileLock = new FileLock(Path.Combine(AppDataHelper.AppDataFolderPath, LockFileName)))
            {
                if (!fileLock.Enter())
                    return;

                AppDataHelper.ClearTempFolder();

                using (new MainForm())
                {
                    Application.Run();
                }
            }
        }
    }
}
