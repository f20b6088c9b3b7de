/*
 * Background worker started by StartGrouping. It walks every instance id in the presenter's d,
 * resolves each instance's managed type, and adds the instance to one GroupedInstancesItem per
 * type. It attaches the type's analysis issues when the presenter already has them. Progress
 * advances one step per instance, and the comparison's read lock is held for the whole walk.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Threading;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata.Managed;
namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class GroupingWorker
        {
            internal GroupingWorker()
            {
            }

            public GroupedInstancesItem[] GroupInstances(AsyncWorkerBase task)
            {
                var items = new Dictionary<ManagedType, GroupedInstancesItem>();
                var progress = task.ProgressTracker;
                progress.StartWork("Grouping instances", ProgressType.CountingItems, false);
                progress.ExpectedTotalProgress = (long)this.H.d.Count;

                this.b.EnterRead();
                // Compared-type flags are computed once, before the loop, and shared by every item
                // created below.
                GaltaVan.Profiler.Memory.ComparedDataFlag comparedTypeFlag = this.b.GetFullComparedTypeFlags(true, true);
                try
                {
                    foreach (var instanceId in this.H.d)
                    {
                        // Checking per instance lets a cancel stop the walk; the finally block
                        // still releases the read lock.
                        task.CheckCancelled();

                        var accessor = this.b.GetTypeInstanceAccessor(instanceId);
                        var typeId = accessor.TypeId;
                        var managedType = this.k.GetManagedType(typeId);

                        GroupedInstancesItem item;
                        if (!items.TryGetValue(managedType, out item))
                        {
                            item = new GroupedInstancesItem(managedType, comparedTypeFlag, this.H.e);
                            items.Add(managedType, item);

                            // Issues are attached only when an item is first created, so each type
                            // is looked up once, however many instances it has.
                            if (this.H.aii != null)
                            {
                                FoundAnalysisIssue[] issues;
                                if (this.H.aii.TryGetValue(managedType, out issues))
                                {
                                    item.AssignAnalysisIssues(issues);
                                }
                            }
                        }
                        // Held and reachable sizes are whatever the retriever knows at this moment
                        // and may be null; UpdateGroupedItems fills group totals later.
                        item.AddInstance(instanceId, ref accessor, this.o.GetHeldInstances(instanceId), this.o.GetReachableInstances(instanceId), managedType.IsArray);

                        progress.IncreaseProgress();
                    }
                }
                finally
                {
                    this.b.LeaveRead();
                }

                return global::Helpers.CollectionHelpers.J<GroupedInstancesItem>(items.Values);
            }
        }
    }
}
