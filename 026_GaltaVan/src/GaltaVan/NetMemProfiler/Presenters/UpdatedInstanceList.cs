/*
 * Holds instance lists without any logic. ActiveInstanceList fixes a key, an id list and the
 * retrieved instances when it is constructed. UpdatedInstanceList refers to one active list and
 * carries filtered results that can be changed. The filtered ids, retrieved instances and total
 * count are set together through AssignedFilteredInstances, while entries and summary flags are
 * assigned separately.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class UpdatedInstanceList
    {

        internal UpdatedInstanceList(ActiveInstanceList activeList)
        {
            this.ActiveList = activeList;
        }

        internal ActiveInstanceList ActiveList { get; private set; }
        internal IList<TypeInstanceId> FilteredInstanceIds { get; set; }
        internal List<InstanceEntry> InstanceEntries { get; set; }
        internal RetrievedInstances RetrievedInstances { get; set; }
        /// <summary>
        /// Stored as passed in, independently of the Count of FilteredInstanceIds.
        /// </summary>
        internal int TotalFilteredInstancesCount { get; set; }
        internal InstancesSummaryFlags SummaryFlags { get; set; }

        /// <summary>
        /// Replaces three related values in one call and leaves InstanceEntries and SummaryFlags as
        /// they were.
        /// </summary>
        internal void AssignedFilteredInstances(IList<TypeInstanceId> filteredInstanceIds, RetrievedInstances retrievedInstances, int nTotalInstances)
        {
            this.FilteredInstanceIds = filteredInstanceIds;
            this.RetrievedInstances = retrievedInstances;
            this.TotalFilteredInstancesCount = nTotalInstances;
        }

    }

    internal class ActiveInstanceList
    {

        /// <summary>
        /// The setters are private, so these three values cannot change after construction.
        /// </summary>
        internal ActiveInstanceList(object key, IList<TypeInstanceId> instances, RetrievedInstances retrievedInstances)
        {
            this.Key = key;
            this.InstanceIds = instances;
            this.RetrievedInstances = retrievedInstances;
        }

        internal object Key { get; private set; }
        internal IList<TypeInstanceId> InstanceIds { get; private set; }
        internal RetrievedInstances RetrievedInstances { get; private set; }
    }

}
