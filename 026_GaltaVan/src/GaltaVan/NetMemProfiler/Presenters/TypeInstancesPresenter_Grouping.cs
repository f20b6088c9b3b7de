/*
 * Handles the end of background grouping and provides small selector helpers over groups and
 * entries. OnGroupingCompleted accepts only the result of the grouping task still stored in
 * m_GroupingTask. It stores the groups before refreshing selection, commands, the summary and the
 * details, all of which read the current groups.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Threading;
using ThreadingProgressType = GaltaVan.Threading.ProgressType;

namespace GaltaVan.NetMemProfiler.Presenters
{
    partial class TypeInstancesPresenter
    {
        private static TypeInstanceId GetInstanceId(InstanceEntry entry)
        {
            return entry.InstanceId;
        }

        /// <summary>
        /// A stale operation is ignored, and one without a result clears the task without changing
        /// the groups. m_GroupedInstances is assigned first because UpdateAllocationsSummary reads
        /// it.
        /// </summary>
        private void OnGroupingCompleted(AsyncOp<GroupedInstancesItem[]> groupingOp)
        {
            if (m_GroupingTask == groupingOp)
            {
                m_GroupingTask = null;
                if (groupingOp.HasResult)
                {
                    m_GroupedInstances = groupingOp.Result;
                    this.UpdateSelection();
                    UpdateCommandStates();
                    this.UpdateAllocationsSummary();
                    this.UpdateDetailsForInstances();
                }
            }
        }

        private static GroupedInstanceIds CreateGroupedInstanceIds(GroupedInstancesItem item)
        {
            return new GroupedInstanceIds(item, item.InstanceIds, item.RetrievedInstances);
        }

        private static TrackedCollection<InstanceEntry> GetGroupInstances(GroupedInstancesItem item)
        {
            return item.Instances;
        }
    }
}
