/*
 * Wraps an unsigned 32-bit type id as a value type whose equality, ordering, hashing and text all
 * come from that raw number. A default instance holds zero.
 */
using System;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Id of a managed type (a type definition of a profiled process); zero means no type.
    /// </summary>
    [Serializable]
    public struct ManagedTypeId : IEquatable<ManagedTypeId>, IComparable<ManagedTypeId>
    {
        /// <summary>
        /// Never assigned, so it keeps the struct's default value.
        /// </summary>
        public static readonly ManagedTypeId Empty;

        /// <summary>
        /// The type is not known; the same value as Empty.
        /// </summary>
        public static readonly ManagedTypeId Unknown;

        readonly uint id;

        public ManagedTypeId(uint id)
        {
            this.id = id;
        }

        public uint RawValue
        {
            get { return id; }
        }

        public uint ToUInt32()
        {
            return id;
        }

        /// <summary>
        /// In an unchecked context, ids above int.MaxValue come out negative, e.g. 0x80000000 gives
        /// -2147483648.
        /// </summary>
        public int ToInt32()
        {
            return (int)id;
        }

        public static bool operator ==(ManagedTypeId x, ManagedTypeId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(ManagedTypeId x, ManagedTypeId y)
        {
            return x.id != y.id;
        }

        public override bool Equals(object obj)
        {
            return obj is ManagedTypeId && ((ManagedTypeId)obj).id == id;
        }

        public bool Equals(ManagedTypeId other)
        {
            return id == other.id;
        }

        /// <summary>
        /// Compares the unsigned values, so a large id sorts after small ones even where ToInt32
        /// makes it negative.
        /// </summary>
        public int CompareTo(ManagedTypeId other)
        {
            return id.CompareTo(other.id);
        }

        /// <summary>
        /// Uses the id itself, so equal ids always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)id;
        }

        public override string ToString()
        {
            // For example, id 42 gives "#42".
            return "#" + id.ToString();
        }
    }
}
