/*
 * Read-only lock for series read directly from real-time data. Each read takes its own
 * ReaderWriterLockSlim and then the data object's read lock, and releases them in reverse order;
 * the write hooks throw NotSupportedException.
 */
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series
{
    internal class RealTimeSourceSeriesLock : RealTimeSeriesLock
    {
        /// <summary>
        /// SupportsRecursion lets the same thread take nested reads without a
        /// LockRecursionException.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim rwLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
        private readonly System.Action enterDataRead;
        private readonly System.Action leaveDataRead;

        internal RealTimeSourceSeriesLock(RealTimeDataBase realTimeData)
            : base(null)
        {
            // Wrapped in a lambda, so any value EnterRead returns is discarded and both
            // constructors store the same Action shape.
            this.enterDataRead = () => realTimeData.EnterRead();
            this.leaveDataRead = realTimeData.LeaveRead;
        }

        internal RealTimeSourceSeriesLock(PerfCounters.PerfCountersRealTimeData realTimeData)
            : base(null)
        {
            this.enterDataRead = () => realTimeData.EnterRead();
            this.leaveDataRead = realTimeData.LeaveRead;
        }

        protected override void EnterReadCore()
        {
            this.rwLock.EnterReadLock();
            this.enterDataRead();
        }

        protected override void LeaveReadCore()
        {
            this.leaveDataRead();
            this.rwLock.ExitReadLock();
        }

        protected override void EnterWriteCore()
        {
            // Because of this, EnterWrite and EnterShallowWrite on this lock throw, after their
            // finally has restored the pending-writer count.
            throw new System.NotSupportedException();
        }

        protected override void LeaveWriteCore()
        {
            throw new System.NotSupportedException();
        }

        public override bool HasLock => this.rwLock.IsReadLockHeld;
    }
}
