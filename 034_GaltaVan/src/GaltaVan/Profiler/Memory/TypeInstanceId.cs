using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Id of a managed instance in a snapshot; zero means no instance, which is what Empty holds.
    /// </summary>
    [Serializable]
    public struct TypeInstanceId : IFormattable, IComparable, IEquatable<TypeInstanceId>, IComparable<TypeInstanceId>
    {
        public static readonly TypeInstanceId Empty;

        readonly uint iid;

        public TypeInstanceId(uint iid)
        {
            this.iid = iid;
        }

        public bool HasValue
        {
            get { return iid != 0; }
        }

        /// <summary>
        /// An id that stands for a graph's origin rather than for a heap instance: the empty id of a
        /// graph built from several referrers, or a wrapped resource instance (see FromResourceInstanceId).
        /// </summary>
        public bool IsOriginId
        {
            get { return iid == 0 || (iid & ResourceInstanceFlag) != 0; }
        }

        /// <summary>
        /// Set on the ids that wrap a resource instance; heap instance ids never reach it.
        /// </summary>
        const uint ResourceInstanceFlag = 0x80000000;

        /// <summary>
        /// The id that stands for a resource instance, as the origin of a resource root graph.
        /// </summary>
        internal static TypeInstanceId FromResourceInstanceId(ResourceTracker.ResourceInstanceId resourceInstanceId)
        {
            return new TypeInstanceId(resourceInstanceId.Value | ResourceInstanceFlag);
        }

        public static TypeInstanceId FromInstanceId(ResourceTracker.ResourceInstanceId resourceInstanceId)
        {
            return FromResourceInstanceId(resourceInstanceId);
        }

        /// <summary>
        /// Whether the id wraps a resource instance (see FromResourceInstanceId).
        /// </summary>
        public bool IsResource
        {
            get { return (iid & ResourceInstanceFlag) != 0; }
        }

        /// <summary>
        /// The resource instance that the id wraps (see FromResourceInstanceId).
        /// </summary>
        public ResourceTracker.ResourceInstanceId GetResourceAddressId()
        {
            return new ResourceTracker.ResourceInstanceId(iid & ~ResourceInstanceFlag);
        }

        public int FastHashCode
        {
            get { return (int)iid; }
        }

        public uint ToValue()
        {
            return iid;
        }

        public override string ToString()
        {
            return "#" + iid.ToString("N0");
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return "#" + iid.ToString("N0", formatProvider);
        }

        public static bool operator ==(TypeInstanceId x, TypeInstanceId y)
        {
            return x.iid == y.iid;
        }

        public static bool operator !=(TypeInstanceId x, TypeInstanceId y)
        {
            return x.iid != y.iid;
        }

        public override bool Equals(object obj)
        {
            return obj is TypeInstanceId && ((TypeInstanceId)obj).iid == iid;
        }

        public override int GetHashCode()
        {
            return (int)iid;
        }

        public bool Equals(TypeInstanceId other)
        {
            return iid == other.iid;
        }

        int IComparable.CompareTo(object obj)
        {
            if (!(obj is TypeInstanceId))
                throw new ArgumentException("The provided object is not a TypeInstanceId", nameof(obj));
            return iid.CompareTo(((TypeInstanceId)obj).iid);
        }

        public int CompareTo(TypeInstanceId other)
        {
            return iid.CompareTo(other.iid);
        }
    }
}
