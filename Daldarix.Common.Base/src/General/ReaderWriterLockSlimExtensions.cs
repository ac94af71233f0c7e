/*
 * Wraps each kind of ReaderWriterLockSlim entry in an IDisposable. A using block enters the lock
 * when the object is created and exits it on Dispose, even when the block throws. The lock is
 * already entered before the object is returned, so the caller holds it from the first line of the
 * block.
 */
using System;
using System.Threading;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Takes a lock for the span of a using block: the returned object releases it when disposed.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable DisposableReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterReadLock();
            return new Release(readerWriterLock.ExitReadLock);
        }

        public static IDisposable DisposableUpgradableReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterUpgradeableReadLock();
            return new Release(readerWriterLock.ExitUpgradeableReadLock);
        }

        public static IDisposable DisposableWriteLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterWriteLock();
            return new Release(readerWriterLock.ExitWriteLock);
        }

        private sealed class Release : IDisposable
        {
            private Action exit;

            public Release(Action exit)
            {
                this.exit = exit;
            }

            public void Dispose()
            {
                // The exit action is cleared after its call, so a second Dispose does nothing
                // instead of exiting the lock twice. ReaderWriterLockSlim requires the exit to run
                // on the thread that entered.
                exit?.Invoke();
                exit = null;
            }
        }
    }
}
