/*
 * Background worker for UpdateGroupedItems: it calls Q.ComputeGroupedSizes for each queued item in
 * X and returns only the non-null results, which are the items with a complete held or reachable
 * total.
 */
using System.Collections.Generic;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
    {
		private sealed partial class ReachableSizeWorker
		{
			internal ReachableSizeWorker()
			{
			}

			public List<GroupedInstanceResult> ComputeReachableSizes(AsyncWorkerBase task)
			{
				List<GroupedInstanceResult> changedItems = new List<GroupedInstanceResult>();

                foreach (var item in this.X)
                {
                    var change = this.Q.ComputeGroupedSizes(item, task);
                    if ( change != null )
                        changedItems.Add(change);
                }

                return changedItems;
			}
		}
	}
}
