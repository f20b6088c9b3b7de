using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace GaltaVan.Threading
{
    public static partial class LockExtensions
    {
        /// <summary>
        /// Acquires a read lock on the read write lock.
        /// </summary>
        /// <param name="rwLock">The lock to acquire the read lock from.</param>
        /// <returns>A value that, while not disposed, keeps the read lock
        /// acquired.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "Recursion")]
        public static AcquiredReadLock EnterRead(ReaderWriterLock rwLock)
        {
            // A timeout of int.MaxValue milliseconds is about 24.8 days, so in practice the call
            // waits until the reader lock is granted.
            rwLock.AcquireReaderLock(int.MaxValue);
            return new AcquiredReadLock(rwLock);
        }

        /// <summary>
        /// Acquires a write lock on the read write lock.
        /// </summary>
        /// <param name="rwLock">The lock to acquire the write lock from.</param>
        /// <returns>A value that, while not disposed, keeps the write lock
        /// acquired.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "Recursion")]
        internal static AcquiredWriteLock EnterWrite(ReaderWriterLock rwLock)
        {
            // Same long wait as for the reader lock; if the thread already holds a reader lock,
            // taking the writer lock can block.
            rwLock.AcquireWriterLock(int.MaxValue);
            return new AcquiredWriteLock(rwLock);
        }

        /// <summary>
        /// Acquires a monitor lock on the specified object.
        /// </summary>
        /// <param name="syncRoot">The object to acquire the lock on.</param>
        /// <returns>A value that, while not disposed, keeps the monitor lock
        /// aquired.</returns>
        /// <seealso cref="Monitor.Enter(object)"/>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "Recursion")]
        public static AcquiredMonitor EnterMonitor(object syncRoot)
        {
            // The handle must be disposed on the same thread that entered, because Monitor.Exit
            // throws when called from a thread that does not own the lock.
            Monitor.Enter(syncRoot);
            return new AcquiredMonitor(syncRoot);
        }
    }

    /// <summary>
    /// Provides a wrapper for an acquired read lock.
    /// </summary>
    public struct AcquiredSlimReadLock : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcquiredSlimReadLock"/>.
        /// </summary>
        /// <param name="rwLock">The acquired read write lock.</param>
        internal AcquiredSlimReadLock(ReaderWriterLockSlim rwLock)
        {
            // A default-constructed instance has a null lock, which Dispose treats as nothing to
            // release.
            m_rwLock = rwLock;
        }

        /// <summary>
        /// Releases the read lock protecting this resource.
        /// </summary>
        public void Dispose()
        {
            // The field is copied to a local before the null check, so the check and the exit act
            // on the same reference.
            ReaderWriterLockSlim rwLock = m_rwLock;
            if (rwLock != null)
            {
                // Each dispose exits once, so disposing the same struct copy twice throws because
                // the read count no longer matches.
                rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The read write lock held.
        /// </summary>
        private readonly ReaderWriterLockSlim m_rwLock;
    }

    /// <summary>
    /// Provides a wrapper for an acquired write lock.
    /// </summary>
    public struct AcquiredSlimWriteLock : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcquiredSlimWriteLock"/>.
        /// </summary>
        /// <param name="rwLock">The acquired read write lock.</param>
        internal AcquiredSlimWriteLock(ReaderWriterLockSlim rwLock)
        {
            m_rwLock = rwLock;
        }

        /// <summary>
        /// Releases the write lock protecting this resource.
        /// </summary>
        public void Dispose()
        {
            // Unlike the read wrapper, this has no null check, so disposing a default instance
            // throws NullReferenceException.
            this.m_rwLock.ExitWriteLock();
        }

        /// <summary>
        /// The read write lock held.
        /// </summary>
        private readonly ReaderWriterLockSlim m_rwLock;
    }
}
