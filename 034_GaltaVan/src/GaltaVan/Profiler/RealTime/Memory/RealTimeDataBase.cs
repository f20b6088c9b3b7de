using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The real-time data of one part of a process (a runtime, or the unmanaged resources), indexed
    /// by the process's report indices and read under the process's read lock.
    /// </summary>
    public abstract class RealTimeDataBase
    {
        protected RealTimeDataBase(ProcessRealTimeData owner)
        {
            this.Owner = owner;
        }

        public ProcessRealTimeData Owner { get; }

        /// <summary>The report times of the process.</summary>
        public TimeCollection ReportTimes => this.Owner.ReportTimes;

        /// <summary>The report times this data holds reports for.</summary>
        public abstract TimeCollection AccumulatedReportTimes { get; }

        internal abstract int ActiveTotal { get; }

        internal abstract int InactiveTotal { get; }

        internal abstract void ResetTotals(bool finished);

        internal abstract void Rebase(int recentIndex, int finishedIndex);

        public AcquiredReadLock EnterRead()
        {
            return this.Owner.EnterRead();
        }

        public void LeaveRead()
        {
            this.Owner.LeaveRead();
        }
    }
}
