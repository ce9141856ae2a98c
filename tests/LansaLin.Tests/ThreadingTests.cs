/*
 * Checks the file lock, the single-job worker and the parsing of hotkey messages.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LansaLin.Messaging;
using LansaLin.Threading;
using Xunit;

namespace LansaLin.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void FileLockRefusesASecondHolderUntilTheFirstIsDisposed()
        {
            var fileName = Path.GetTempFileName();

            // Two locks on one file: a second Enter by the first holder fails too, so the lock
            // isn't re-entrant, and the other lock gets it only after the first is disposed.
            using (var second = new FileLock(fileName))
            {
                using (var first = new FileLock(fileName))
                {
                    Assert.True(first.Enter());
                    Assert.False(first.Enter());
                    Assert.False(second.Enter());
                }

                Assert.True(second.Enter());
            }
        }

        [Fact]
        public async Task TryQueueWorkAsyncRefusesWhileAJobRuns()
        {
            using (var worker = new SynchronousWorker())
            using (var release = new ManualResetEventSlim(false))
            {
                var running = worker.TryQueueWorkAsync(() => release.Wait());
                // Gives the blocking job time to start, so the next request finds the worker busy
                // and is refused.
                Thread.Sleep(200);

                Assert.False(await worker.TryQueueWorkAsync(() => { }));
                release.Set();
                Assert.True(await running);
                Assert.True(await worker.TryQueueWorkAsync(() => { }));
            }
        }

        [Fact]
        public void ParseHotKeyReadsTheKeyFromTheHighWordAndTheModifiersFromTheLowWord()
        {
            // The high word 0x41 is Keys.A, and the low word 6 must read as Control and Shift.
            var hotKey = GlobalHotKey.ParseHotKey(Message.Create(System.IntPtr.Zero, 0x0312, System.IntPtr.Zero, (System.IntPtr)0x00410006));

            Assert.Equal(Keys.A, hotKey.Keys);
            Assert.Equal(KeyModifier.Control | KeyModifier.Shift, hotKey.Modifiers);
        }
    }
}
