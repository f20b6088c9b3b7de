using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// What one read of a process's incremental real-time data (ProcessRealTimeData.ReadIncrement) added: the
    /// number of new reports and comments, and the new type and resource entries.
    /// </summary>
    internal sealed class ProcessRealTimeUpdate
    {
        internal ProcessRealTimeUpdate(int newReports, int newComments, ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            this.NewReports = newReports;
            this.NewComments = newComments;
            this.NewEntries = newEntries;
        }

        internal int NewReports { get; }

        internal int NewComments { get; }

        internal ICollection<RealTimeInstanceSetEntry> NewEntries { get; }
    }
}
