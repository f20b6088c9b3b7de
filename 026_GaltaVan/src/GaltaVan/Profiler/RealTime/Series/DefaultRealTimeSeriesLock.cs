/*
 * Backs RealTimeSeriesLock with one ReaderWriterLockSlim: each enter/leave hook maps directly onto
 * it, and the base class adds base-lock chaining and pending-writer counting.
 */
using System.Threading;

namespace GaltaVan.Profiler.RealTime.Series
{
    public sealed class DefaultRealTimeSeriesLock : RealTimeSeriesLock
    {
        /// <summary>
        /// The default constructor gives the NoRecursion policy, so re-entering on the same thread
        /// throws LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        public DefaultRealTimeSeriesLock() : base()
        {
        }

        protected override void EnterReadCore()
        {
            this.rwLock.EnterReadLock();
        }

        protected override void LeaveReadCore()
        {
            this.rwLock.ExitReadLock();
        }

        protected override void EnterWriteCore()
        {
            this.rwLock.EnterWriteLock();
        }

        protected override void LeaveWriteCore()
        {
            this.rwLock.ExitWriteLock();
        }

        /// <summary>
        /// This is per thread: it is true only when the calling thread holds a read or write lock.
        /// </summary>
        public override bool HasLock => this.rwLock.IsReadLockHeld || this.rwLock.IsWriteLockHeld;
    }
}
