using GaltaVan.Profiler.RealTime;

namespace A
{
    /// <summary>
    /// A buffer of a collected performance counter as a remote session asks for its new values:
    /// the buffer's id and the number of reports it holds (ReportCount), taken under the data's read lock.
    /// </summary>
    internal sealed class CollectedCounterBufferInfo
    {
        internal CollectedCounterBufferInfo(BufferId bufferId, int reportCount)
        {
            this.BufferId = bufferId;
            this.ReportCount = reportCount;
        }

        internal BufferId BufferId { get; }

        internal int ReportCount { get; }
    }
}
