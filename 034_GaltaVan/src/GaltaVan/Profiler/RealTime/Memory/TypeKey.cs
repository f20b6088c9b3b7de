using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Keys a runtime's type entries: a managed type id and the resource kind id it is counted under.
    /// </summary>
    internal struct TypeKey : IEquatable<TypeKey>
    {
        internal readonly ManagedTypeId TypeId;
        internal readonly uint KindId;

        internal TypeKey(ManagedTypeId typeId, uint kindId)
        {
            this.TypeId = typeId;
            this.KindId = kindId;
        }

        public bool Equals(TypeKey other)
        {
            return this.TypeId == other.TypeId && this.KindId == other.KindId;
        }

        public override bool Equals(object obj)
        {
            return obj is TypeKey && this.Equals((TypeKey)obj);
        }

        public override int GetHashCode()
        {
            return this.TypeId.GetHashCode() * 31 + (int)this.KindId;
        }
    }
}
