/*
 * Orders ComparedResourceInfo objects by their FullName strings, for sorting APIs that take a
 * non-generic IComparer.
 */
using System;
using System.Collections;

namespace L
{
    internal sealed class ComparedResourceInfoComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo first =
                x as GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo;
            GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo second =
                y as GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo;

            if (first != null && second != null)
            {
                return first.FullName.CompareTo(second.FullName);
            }
            // If either argument is null or is not a ComparedResourceInfo, the pair is reported as
            // equal instead of raising an exception.
            return 0;
        }
    }
}
