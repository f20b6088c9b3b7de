using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// One set of duplicate instances as the duplicate instances analysis finds and saves it: its
    /// instances, and the index of the set that fully holds it (-1 when none does). The index of
    /// the set among the analyser's sets is its identity.
    /// </summary>
    internal class DuplicateSetData
    {
        private readonly TypeInstanceId[] instances;

        internal DuplicateSetData(InstanceSet instances)
        {
            this.instances = new TypeInstanceId[instances.Count];
            instances.CopyTo(this.instances, 0);
            this.IndexFullyHeldBy = -1;
        }

        internal TypeInstanceId[] Instances
        {
            get { return this.instances; }
        }

        internal int IndexFullyHeldBy { get; set; }
    }
}
