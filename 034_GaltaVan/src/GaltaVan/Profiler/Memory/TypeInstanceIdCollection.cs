using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A fixed list of instance ids, such as the instances that an instance details view can
    /// navigate between. The ids are copied when the collection is created.
    /// </summary>
    public class TypeInstanceIdCollection : ReadOnlyCollection<TypeInstanceId>
    {
        public static readonly TypeInstanceIdCollection Empty = new TypeInstanceIdCollection(new TypeInstanceId[0]);

        public TypeInstanceIdCollection(IEnumerable<TypeInstanceId> instanceIds)
            : base(new List<TypeInstanceId>(instanceIds))
        {
        }
    }
}
