using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// What one read of a process's incremental real-time data (ProcessRealTimeData.SX) added: the
    /// number of new reports (N) and comments (Q), and the new type and resource entries (E).
    /// </summary>
    internal sealed class ProcessRealTimeUpdate
    {
        internal ProcessRealTimeUpdate(int newReports, int newComments, ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            this.N = newReports;
            this.Q = newComments;
            this.E = newEntries;
        }

        internal int N { get; }

        internal int Q { get; }

        internal ICollection<RealTimeInstanceSetEntry> E { get; }
    }
}
