using System;
using System.Collections.Generic;
using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The performance counters collected in a session: the times of their reports and the buffers
    /// of the counters. Readers hold the read lock while they read.
    /// </summary>
    public partial class PerfCountersRealTimeData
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

        private readonly List<CollectedPerformanceCounter> collectedCounters = new List<CollectedPerformanceCounter>();

        /// <summary>The counters collected in the session, in the order they were added; read under the read lock.</summary>
        public ICollection<CollectedPerformanceCounter> CollectedCounters => this.collectedCounters;

        internal void AddCollectedCounter(CollectedPerformanceCounter counter)
        {
            this.collectedCounters.Add(counter);
            this.CollectedCountersChanged?.Invoke(this, EventArgs.Empty);
        }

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
