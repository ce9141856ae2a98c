/*
 * Runs queued actions on task threads one at a time, because every task takes the same monitor.
 * QueueWorkAsync waits for its turn, while TryQueueWorkAsync gives up at once if another action
 * holds the lock. An exception from an action is shown in a message box instead of faulting the
 * task. Dispose clears the lock object, so later queue calls throw.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LansaLin.Threading
{
    public class SynchronousWorker : IDisposable
    {
        private object _workLock = new object();

        public Task QueueWorkAsync(Action action, bool longRunning = false)
        {
            // The field is copied to a local so the check and the task use the same object even if
            // Dispose clears the field in between; tasks already queued still run under it.
            var workLock = _workLock;

            if (workLock == null)
                throw new ObjectDisposedException(null, "SynchronousWorker is disposed.");

            return Task.Factory.StartNew(() =>
            {
                // Blocks until the running action finishes, so actions never overlap.
                Monitor.Enter(workLock);

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unhandled exception: " + ex, "LansaLin - Error");
                }
                finally { Monitor.Exit(workLock); }
            }, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
        }

        public Task<bool> TryQueueWorkAsync(Action action, bool longRunning = false)
        {
            var workLock = _workLock;

            if (workLock == null)
                throw new ObjectDisposedException(null, "SynchronousWorker is disposed.");

            return Task.Factory.StartNew(() =>
            {
                // This is non-blocking: if another action holds the lock, the action is skipped
                // and the task's result is false.
                if (!Monitor.TryEnter(workLock))
                    return false;

                try
                {
                    action();

                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unhandled exception: " + ex, "LansaLin - Error");

                    // An action that throws still counts as run, so the result is true; false only
                    // means the lock was busy.
                    return true;
                }
                finally { Monitor.Exit(workLock); }
            }, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            _workLock = null;
        }

        #endregion
    }
}
