using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Keys the unmanaged resource entries: a resource id (L) and the resource kind id (p) it is
    /// counted under.
    /// </summary>
    internal struct ResourceKey : IEquatable<ResourceKey>
    {
        internal readonly uint L;
        internal readonly uint p;

        internal ResourceKey(uint resourceId, uint kindId)
        {
            this.L = resourceId;
            this.p = kindId;
        }

        public bool Equals(ResourceKey other)
        {
            return this.L == other.L && this.p == other.p;
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceKey && this.Equals((ResourceKey)obj);
        }

        public override int GetHashCode()
        {
            return (int)this.L * 31 + (int)this.p;
        }
    }
}
