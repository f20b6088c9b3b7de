using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Keys the unmanaged resource entries: a resource id (ResourceId) and the resource kind id (KindId) it is
    /// counted under.
    /// </summary>
    internal struct ResourceKey : IEquatable<ResourceKey>
    {
        internal readonly uint ResourceId;
        internal readonly uint KindId;

        internal ResourceKey(uint resourceId, uint kindId)
        {
            this.ResourceId = resourceId;
            this.KindId = kindId;
        }

        public bool Equals(ResourceKey other)
        {
            return this.ResourceId == other.ResourceId && this.KindId == other.KindId;
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceKey && this.Equals((ResourceKey)obj);
        }

        public override int GetHashCode()
        {
            return (int)this.ResourceId * 31 + (int)this.KindId;
        }
    }
}
