/*
 * Result of ComputeGroupedSizes for one grouped item; Held or Reachable is null when not every
 * instance of the item had a value yet.
 */
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
    {
		private sealed class GroupedInstanceResult
		{
			public GroupedInstanceResult()
			{
			}

			public GaltaVan.NetMemProfiler.Presenters.GroupedInstancesItem Item;

            public GaltaVan.Profiler.Memory.ExtendedSize? Held;

            public GaltaVan.Profiler.Memory.ExtendedSize? Reachable;
        }
    }
}
