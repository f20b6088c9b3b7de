using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Id of a call stack recorded by the profiler; zero means no call stack, which is what Empty holds.
    /// </summary>
    [Serializable]
    public struct CallStackId : IEquatable<CallStackId>, IComparable<CallStackId>
    {
        /// <summary>
        /// The default value, with id zero, which stands for no call stack.
        /// </summary>
        public static readonly CallStackId Empty;

        readonly uint id;

        public CallStackId(uint id)
        {
            this.id = id;
        }

        public uint Value
        {
            get { return id; }
        }

        public uint ToUInt32()
        {
            return id;
        }

        public static bool operator ==(CallStackId x, CallStackId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(CallStackId x, CallStackId y)
        {
            return x.id != y.id;
        }

        public override bool Equals(object obj)
        {
            return obj is CallStackId && ((CallStackId)obj).id == id;
        }

        public bool Equals(CallStackId other)
        {
            return id == other.id;
        }

        public int CompareTo(CallStackId other)
        {
            // Orders by the numeric id, so Empty (zero) sorts first.
            return id.CompareTo(other.id);
        }

        public override int GetHashCode()
        {
            // In an unchecked context, ids above int.MaxValue wrap to negative hashes, e.g.
            // 0x80000000 gives int.MinValue.
            return (int)id;
        }

        public override string ToString()
        {
            // For example, id 42 gives "#42".
            return "#" + id.ToString();
        }
    }
}
