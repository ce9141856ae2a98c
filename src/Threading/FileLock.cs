/*
 * Acts as an exclusive lock keyed by a file path. Enter opens the file with no sharing, so any
 * other attempt to open it fails until Dispose closes the stream, which also deletes the file.
 */
using System;
using System.IO;

using LansaLin.Core.Helpers;

namespace LansaLin.Threading
{
    public class FileLock : IDisposable
    {
        private string _fileName;
        private FileStream _fileStream;

        public FileLock(string fileName)
        {
            _fileName = fileName;
        }

        public bool Enter()
        {
            // The lock is not re-entrant, so a second Enter on the same instance returns false.
            if (_fileStream != null)
                return false;

            try
            {
                _fileStream = new FileStream(_fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite,
                    FileShare.None, 4096, FileOptions.DeleteOnClose);

                return true;
            }
            catch
            {
                // Any open failure, including the file being held elsewhere, returns false rather
                // than throwing.
                return false;
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called with false, this leaves the stream alone; only Dispose closes it and releases
            // the lock.
            if (!disposing)
                return;

            GCHelper.DisposeIfNotNull(ref _fileStream);
        }

        #endregion
    }
}
