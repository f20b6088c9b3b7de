/*
 * Adapts an instance predicate Y to instance ids for FilterInstances: each id is resolved through
 * Q, and ids with no instance never match. Matches and MatchesInstance perform the same check.
 */
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
	{
		private sealed partial class InstancePredicate
		{		
            internal InstancePredicate()
			{
			}

			public bool Matches(TypeInstanceId instanceId)
		 	{
				TypeInstance instance = Q.GetTypeInstance(instanceId);
				return instance != null && Y(instance);
		 	}

			public bool MatchesInstance(TypeInstanceId instanceId)
			{
				TypeInstance instance = Q.GetTypeInstance(instanceId);
				return instance != null && Y(instance);
			}
		}
	}
}
