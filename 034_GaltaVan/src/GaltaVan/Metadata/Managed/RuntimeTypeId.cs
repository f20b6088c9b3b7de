using System;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Id of a runtime type (a type as loaded by the runtime, e.g. a constructed generic); zero means
    /// no type, which is what Empty holds.
    /// </summary>
    [Serializable]
    public struct RuntimeTypeId : IEquatable<RuntimeTypeId>, IComparable<RuntimeTypeId>
    {
        public static readonly RuntimeTypeId Empty;

        readonly uint id;

        public RuntimeTypeId(uint id)
        {
            this.id = id;
        }

        public uint ToUInt32()
        {
            return id;
        }

        public static bool operator ==(RuntimeTypeId x, RuntimeTypeId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(RuntimeTypeId x, RuntimeTypeId y)
        {
            return x.id != y.id;
        }

        public override bool Equals(object obj)
        {
            return obj is RuntimeTypeId && ((RuntimeTypeId)obj).id == id;
        }

        public bool Equals(RuntimeTypeId other)
        {
            return id == other.id;
        }

        public int CompareTo(RuntimeTypeId other)
        {
            return id.CompareTo(other.id);
        }

        public override int GetHashCode()
        {
            return (int)id;
        }

        public override string ToString()
        {
            return "#" + id.ToString();
        }
    }
}
