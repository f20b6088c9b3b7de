using GaltaVan.Profiler.RealTime;

namespace A
{
    /// <summary>
    /// A buffer of a collected performance counter as a remote session asks for its new values:
    /// the buffer's id and the number of reports it holds (OS), taken under the data's read lock.
    /// </summary>
    internal sealed class GAS
    {
        internal GAS(BufferId bufferId, int reportCount)
        {
            this.BufferId = bufferId;
            this.OS = reportCount;
        }

        internal BufferId BufferId { get; }

        internal int OS { get; }
    }
}
