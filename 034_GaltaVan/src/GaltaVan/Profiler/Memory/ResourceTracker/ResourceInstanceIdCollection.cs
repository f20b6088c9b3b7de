using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// A fixed list of resource instance ids, such as the resource instances that a details view
    /// can navigate between. The ids are copied when the collection is created.
    /// </summary>
    public class ResourceInstanceIdCollection : ReadOnlyCollection<ResourceInstanceId>
    {
        public static readonly ResourceInstanceIdCollection Empty = new ResourceInstanceIdCollection(new ResourceInstanceId[0]);

        public ResourceInstanceIdCollection(IEnumerable<ResourceInstanceId> instanceIds)
            : base(new List<ResourceInstanceId>(instanceIds))
        {
        }
    }
}
