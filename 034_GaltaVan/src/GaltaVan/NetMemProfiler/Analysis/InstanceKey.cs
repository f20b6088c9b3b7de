/*
 * Pairs an object reference with a flag as a hashable value key, so one object can yield two
 * distinct keys, one per flag value.
 */
using System;

namespace GaltaVan.NetMemProfiler.Analysis
{
    internal struct InstanceKey : IEquatable<InstanceKey>
    {
        internal readonly object Instance;
        internal readonly bool Flag;

        internal InstanceKey(object Instance, bool Flag)
        {
            this.Instance = Instance;
            this.Flag = Flag;
        }

        public bool Equals(InstanceKey other)
        {
            // Object == compares references, so two distinct but value-equal instances give
            // different keys.
            return other.Instance == this.Instance && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is InstanceKey && Equals((InstanceKey)obj);
        }

        public override int GetHashCode()
        {
            // Equal references give equal hashes; the Boolean hash adds 1 for true and 0 for
            // false.
            return this.Instance.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
