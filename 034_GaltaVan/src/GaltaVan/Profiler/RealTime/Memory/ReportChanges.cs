using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// What reading stored real-time reports added: the type ids and resource ids that were not
    /// known yet, and the new entries.
    /// </summary>
    internal sealed class ReportChanges
    {
        internal readonly List<ManagedTypeId> NewTypeIds = new List<ManagedTypeId>();
        internal readonly List<RealTimeInstanceSetEntry> NewEntries = new List<RealTimeInstanceSetEntry>();
        internal readonly List<uint> NewResourceIds = new List<uint>();
    }
}
