using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Extension methods for ReaderWriterLockSlim and other locks.
    /// </summary>
    public static partial class LockExtensions
    {
        /// <summary>
        /// Acquires a read lock on the read write lock.
        /// </summary>
        /// <param name="rwLock">The lock to acquire the read lock from.</param>
        /// <returns>A value that, while not disposed, keeps the read lock
        /// acquired.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "Recursion")]
        public static AcquiredSlimReadLock EnterRead(this ReaderWriterLockSlim rwLock)
        {
            // The lock is entered before the handle exists, so if entering throws, no handle is
            // returned and nothing will later try to exit.
            rwLock.EnterReadLock();
            return new AcquiredSlimReadLock(rwLock);
        }

        /// <summary>
        /// Acquires a write lock on the read write lock.
        /// </summary>
        /// <param name="rwLock">The lock to acquire the write lock from.</param>
        /// <returns>A value that, while not disposed, keeps the write lock
        /// acquired.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "Recursion")]
        public static AcquiredSlimWriteLock EnterWrite(this ReaderWriterLockSlim rwLock)
        {
            // Throws if the calling thread already holds this lock in a mode that cannot be
            // upgraded, unless the lock was created with recursion support.
            rwLock.EnterWriteLock();
            return new AcquiredSlimWriteLock(rwLock);
        }
    }
}
