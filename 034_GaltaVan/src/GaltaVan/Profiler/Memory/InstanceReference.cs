/*
 * A directed pair of instance ids, with value equality over both ends.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    public struct InstanceReference : IEquatable<InstanceReference>
    {
        public readonly TypeInstanceId FromInstance;
        public readonly TypeInstanceId ToInstance;

        public InstanceReference( TypeInstanceId fromInstance, TypeInstanceId toInstance )
        {
            FromInstance = fromInstance;
            ToInstance = toInstance;
        }

        public bool Equals( InstanceReference other )
        {
            // Order matters: a reference from a to b does not equal one from b to a.
            return FromInstance == other.FromInstance && ToInstance == other.ToInstance;
        }

        public override bool Equals( object obj )
        {
            // Null or any object of another type gives false.
            return obj is InstanceReference && Equals( (InstanceReference)obj );
        }

        public override int GetHashCode()
        {
            // The sum is symmetric, so the pairs (3, 5) and (5, 3) both hash to 8 while still
            // comparing unequal.
            return FromInstance.GetHashCode() + ToInstance.GetHashCode();
        }
    }
}
