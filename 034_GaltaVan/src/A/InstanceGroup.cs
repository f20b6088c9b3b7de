/*
 * Holds a set of instance ids as an array, together with an index that starts at -1 and can be set
 * by callers.
 */
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;

namespace A
{
    class InstanceGroup
    {
        private TypeInstanceId[] instances;
        private int indexFullyHeldBy;

        internal InstanceGroup(ICollection<TypeInstanceId> instanceIds)
        {
            // An incoming array is kept as is without a copy, so later changes to it show through;
            // any other collection is copied into a new array.
            Instances = instanceIds as TypeInstanceId[];
            if (Instances == null)
            {
                Instances = GaltaVan.Collections.ArrayHelper.ToArray<TypeInstanceId>(instanceIds);
            }

            // -1 is the starting value, before any caller sets an index.
            IndexFullyHeldBy = -1;
        }

        internal TypeInstanceId[] Instances
        {
            get { return instances; }
            set { instances = value; }
        }

        internal int IndexFullyHeldBy
        {
            get { return indexFullyHeldBy; }
            set { indexFullyHeldBy = value; }
        }
    }
}
