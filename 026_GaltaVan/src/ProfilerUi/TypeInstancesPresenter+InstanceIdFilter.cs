/*
 * Wraps an id collection as a predicate for FilterByIds; a null collection matches nothing,
 * otherwise the collection's own Contains decides.
 */
using GaltaVan.Profiler.Memory;
using System.Collections.Generic;

namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class InstanceIdFilter
        {
            internal InstanceIdFilter(ICollection<TypeInstanceId> instanceIds)
            {
                O = instanceIds;
            }

            internal bool Contains(TypeInstanceId instanceId)
            {
                if (O == null)
                {
                    return false;
                }
                return O.Contains(instanceId);
            }
        }
    }
}
