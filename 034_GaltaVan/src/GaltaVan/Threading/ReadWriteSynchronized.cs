using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Base of objects whose data is read under a shared (recursive) read lock. SyncRoot guards
    /// short decisions taken outside the read lock.
    /// </summary>
    public abstract class ReadWriteSynchronized
    {
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private readonly object syncRoot = new object();

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        /// <summary>
        /// Enters the read lock; it is left by disposing the result or by calling LeaveRead.
        /// </summary>
        public AcquiredSlimReadLock EnterRead()
        {
            return this.rwLock.EnterRead();
        }

        /// <summary>
        /// Enters the read lock only if that needs no wait; true when it was entered.
        /// </summary>
        public bool TryEnterRead()
        {
            return this.rwLock.TryEnterReadLock(0);
        }

        public void LeaveRead()
        {
            this.rwLock.ExitReadLock();
        }

        /// <summary>
        /// Waits for all readers; the data may be replaced while the result is not disposed.
        /// </summary>
        protected AcquiredSlimWriteLock EnterWrite()
        {
            return this.rwLock.EnterWrite();
        }
    }
}
