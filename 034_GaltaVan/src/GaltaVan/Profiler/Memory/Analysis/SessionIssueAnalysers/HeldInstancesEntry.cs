/*
 * Wraps a collection of instance ids as an array, together with an IndexFullyHeldBy value that
 * starts at -1 and is set only through its property.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Analysis.SessionIssueAnalysers
{
    internal class HeldInstancesEntry
    {
        /// <summary>
        /// Initializes a new instance of <see cref="HeldInstancesEntry"/>.
        /// </summary>
        internal HeldInstancesEntry(ICollection<TypeInstanceId> instances)
        {
            // An array argument is kept as the same array rather than copied, so later changes to
            // it show through Instances.
            this.Instances = instances as TypeInstanceId[];
            if (this.Instances == null)
                this.Instances = GaltaVan.Collections.ArrayUtilities.ToArray<TypeInstanceId>(instances);

            this.IndexFullyHeldBy = -1;
        }

        internal TypeInstanceId[] Instances { get; set; }

        internal int IndexFullyHeldBy { get; set; }
    }
}
