/*
 * Pairs an object reference with a boolean as a hashable key, where two keys match only for the
 * very same instance and the same flag.
 */
using System;

namespace NetMemProfiler.Core
{
    internal struct ObjectFlagKey : IEquatable<ObjectFlagKey>
    {
        internal readonly object Instance;
        internal readonly bool Flag;
        internal ObjectFlagKey(object instance, bool flag)
        {
            this.Instance = instance;
            this.Flag = flag;
        }

        public bool Equals(ObjectFlagKey other)
        {
            // Operator == on object compares references, so distinct but equal-valued instances
            // are different keys.
            return other.Instance == this.Instance && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectFlagKey && Equals((ObjectFlagKey)obj);
        }

        public override int GetHashCode()
        {
            // Instance must be non-null or this throws; equal keys hash alike because they hold
            // the same object.
            return this.Instance.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
