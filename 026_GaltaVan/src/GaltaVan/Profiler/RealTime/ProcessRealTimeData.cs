using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time data of a profiled process: the report times that the real-time data of its
    /// runtimes and resources index by. Readers hold the read lock while they read.
    /// </summary>
    public class ProcessRealTimeData
    {
        private readonly ReaderWriterLock dataLock = new ReaderWriterLock();

        internal ProcessRealTimeData(ProfiledProcess process)
        {
            this.Process = process;
            this.ReportTimes = new TimeCollection(0);
        }

        public ProfiledProcess Process { get; }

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
