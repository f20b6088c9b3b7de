/*
 * Wraps a uint identifier for a resource instance with value equality, ordering and display
 * prefixed by '#', where zero marks an absent id.
 */
using System;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    public struct ResourceInstanceId : IFormattable, IComparable, IEquatable<ResourceInstanceId>, IComparable<ResourceInstanceId>
    {
        /// <summary>
        /// Default value, whose id is zero, so HasValue is false for it.
        /// </summary>
        public static readonly ResourceInstanceId Empty;

        readonly uint iid;

        internal ResourceInstanceId(uint iid)
        {
            this.iid = iid;
        }

        internal uint Value
        {
            get { return iid; }
        }

        public bool HasValue
        {
            get
            {
                return iid != 0;
            }
        }

        public override string ToString()
        {
            return "#" + iid.ToString("N0");
        }

        /// <summary>
        /// The format argument is ignored, and the number is shown with N0 grouping from the given
        /// provider. For example, 1234 becomes "#1,234" under an English culture.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return "#" + iid.ToString("N0", formatProvider);
        }

        public static bool operator ==(ResourceInstanceId x, ResourceInstanceId y)
        {
            return x.iid == y.iid;
        }

        public static bool operator !=(ResourceInstanceId x, ResourceInstanceId y)
        {
            return x.iid != y.iid;
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceInstanceId && ((ResourceInstanceId)obj).iid == iid;
        }

        public override int GetHashCode()
        {
            return (int)iid;
        }

        public bool Equals(ResourceInstanceId other)
        {
            return iid == other.iid;
        }

        /// <summary>
        /// Throws ArgumentException for null or any other type. Ordering follows the unsigned
        /// value, so ids above int.MaxValue sort after smaller ones.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (!(obj is ResourceInstanceId))
                throw new ArgumentException("The provided object is not a ResourceInstanceId", nameof(obj));
            ResourceInstanceId other = (ResourceInstanceId)obj;
            return this.iid.CompareTo(other.iid);
        }

        public int CompareTo(ResourceInstanceId other)
        {
            return this.iid.CompareTo(other.iid);
        }
    }
}
