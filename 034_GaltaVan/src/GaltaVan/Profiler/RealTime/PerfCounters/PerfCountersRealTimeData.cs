using System;
using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The performance counters collected in a session: the times of their reports and the buffers
    /// of the counters. Readers hold the read lock while they read.
    /// </summary>
    public class PerfCountersRealTimeData
    {
        private readonly ReaderWriterLock dataLock = new ReaderWriterLock();

        internal PerfCountersRealTimeData()
        {
            this.ReportTimes = new TimeCollection(0);
        }

        /// <summary>Raised when counter values have been added.</summary>
        public event EventHandler RealTimeDataUpdated;

        /// <summary>Raised when counters have been added to or removed from the collection.</summary>
        public event EventHandler CollectedCountersChanged;

        /// <summary>Raised when counter buffers (e.g. of a new process or instance) have become available.</summary>
        public event EventHandler AvailableBuffersChanged;

        public TimeCollection ReportTimes { get; }

        public AcquiredReadLock EnterRead()
        {
            this.dataLock.AcquireReaderLock(Timeout.Infinite);
            return new AcquiredReadLock(this.dataLock);
        }

        public void LeaveRead()
        {
            this.dataLock.ReleaseReaderLock();
        }
    }
}
