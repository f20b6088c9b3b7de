/*
 * Re-exposes the base model as a CollapsedPresenterModel and provides a comparison that orders
 * type and instance-data pairs by instance count, largest first.
 */
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views
{
    public class InstancesCountComparer : PresenterBase2
    {
        internal new CollapsedPresenterModel Model
        {
            get { return (CollapsedPresenterModel)base.Model; }
        }

        private static int CompareByInstancesCount(KeyValuePair<ManagedType, CollapsedInstancesData> x, KeyValuePair<ManagedType, CollapsedInstancesData> y)
        {
            // Negating CompareTo reverses the order: counts 5 and 2 give -1, so 5 sorts first.
            return -x.Value.InstancesCount.CompareTo(y.Value.InstancesCount);
        }
    }
}
