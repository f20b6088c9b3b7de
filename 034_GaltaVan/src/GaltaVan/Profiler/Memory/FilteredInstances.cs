/*
 * A plain data holder for instance ids, retrieved instances, summary flags and a total count, with
 * no logic.
 */
using System;
using System.Collections.Immutable;

namespace GaltaVan.Profiler.Memory
{
    public class FilteredInstances
    {
        public TypeInstanceId[] InstanceIds;
        
        public RetrievedInstances RetrievedInstances;

        public InstancesSummaryFlags SummaryFlags;

        public int TotalInstancesCount;
    }
}
