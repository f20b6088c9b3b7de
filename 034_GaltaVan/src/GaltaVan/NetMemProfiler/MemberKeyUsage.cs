/*
 * Pairs an object key with a boolean flag so the pair can be compared and hashed as one value.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
    internal struct MemberKeyUsage : IEquatable<MemberKeyUsage>
    {
        internal readonly object Key;
        internal readonly bool Flag;

        internal MemberKeyUsage(object key, bool flag)
        {
            this.Key = key;
            this.Flag = flag;
        }

        public bool Equals(MemberKeyUsage other)
        {
            // Key is typed object, so == compares references: two distinct keys with equal
            // contents do not match.
            return other.Key == Key && other.Flag == Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is MemberKeyUsage && Equals((MemberKeyUsage)obj);
        }

        public override int GetHashCode()
        {
            // A null Key makes this throw NullReferenceException.
            return Key.GetHashCode() + Flag.GetHashCode();
        }
    }
}
