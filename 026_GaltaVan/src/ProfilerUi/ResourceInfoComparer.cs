/*
 * Orders ComparedResourceInfo items by FullName for non-generic sorting APIs.
 */
namespace ProfilerUi
{
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using System;
    using System.Collections;

    internal sealed class ResourceInfoComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            ComparedResourceInfo info = a as ComparedResourceInfo;
            ComparedResourceInfo info2 = b as ComparedResourceInfo;
            // Nulls and objects of other types compare equal to anything, so mixed input does not
            // throw.
            if ((info == null) || (info2 == null))
            {
                return 0;
            }
            return info.FullName.CompareTo(info2.FullName);
        }
    }
}
