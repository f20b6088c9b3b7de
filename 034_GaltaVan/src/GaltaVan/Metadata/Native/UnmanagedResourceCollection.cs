using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Metadata.Native
{
    /// <summary>
    /// A fixed list of unmanaged resources, such as the resources that a details view can
    /// navigate between. The resources are copied when the collection is created.
    /// </summary>
    public class UnmanagedResourceCollection : ReadOnlyCollection<UnmanagedResource>
    {
        public static readonly UnmanagedResourceCollection Empty = new UnmanagedResourceCollection(new UnmanagedResource[0]);

        public UnmanagedResourceCollection(IEnumerable<UnmanagedResource> resources)
            : base(new List<UnmanagedResource>(resources))
        {
        }

        public UnmanagedResourceCollection Clone()
        {
            return new UnmanagedResourceCollection(this);
        }
    }
}
