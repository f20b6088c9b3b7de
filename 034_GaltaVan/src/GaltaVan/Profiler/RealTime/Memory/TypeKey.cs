using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Keys a runtime's type entries: a managed type id and the resource kind id it is counted under.
    /// </summary>
    internal struct TypeKey : IEquatable<TypeKey>
    {
        internal readonly ManagedTypeId n;
        internal readonly uint o;

        internal TypeKey(ManagedTypeId typeId, uint kindId)
        {
            this.n = typeId;
            this.o = kindId;
        }

        public bool Equals(TypeKey other)
        {
            return this.n == other.n && this.o == other.o;
        }

        public override bool Equals(object obj)
        {
            return obj is TypeKey && this.Equals((TypeKey)obj);
        }

        public override int GetHashCode()
        {
            return this.n.GetHashCode() * 31 + (int)this.o;
        }
    }
}
