/*
 * An immutable pair of TypeInstanceId values with order-sensitive value equality, so it can serve
 * as a hash key.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Core
{
    struct TypeInstanceIdPair : IEquatable<TypeInstanceIdPair>
    {
        internal readonly TypeInstanceId First;
        internal readonly TypeInstanceId Second;

        internal TypeInstanceIdPair(TypeInstanceId first, TypeInstanceId second)
        {
            this.First = first;
            this.Second = second;
        }

        public bool Equals(TypeInstanceIdPair other)
        {
            return First == other.First && Second == other.Second;
        }

        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            return (obj is TypeInstanceIdPair && Equals((TypeInstanceIdPair)obj));
        }

        public override int GetHashCode()
        {
            // Summing makes (a, b) and (b, a) hash alike, though Equals still tells them apart.
            return First.GetHashCode() + Second.GetHashCode();
        }
    }
}
