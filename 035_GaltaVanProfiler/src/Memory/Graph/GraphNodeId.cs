/*
 * Wraps an int as a node id with value equality, where zero is Empty and the sign bit marks ids
 * printed with a "C#" prefix.
 */
using System;
using System.Globalization;

namespace GaltaVan.Profiler.Memory.Graph
{
    public struct GraphNodeId : IEquatable<GraphNodeId>
    {
        /// <summary>
        /// Also equal to default(GraphNodeId), so unset fields and failed TryGetValue lookups read
        /// as Empty.
        /// </summary>
        public static readonly GraphNodeId Empty = new GraphNodeId(0);
        internal const int FlagMask = int.MinValue;
        private readonly int id;
        internal GraphNodeId(int id)
        {
            this.id = id;
        }

        public bool IsEmpty => id == 0;

        public bool HasValue => id != 0;

        public static bool operator ==(GraphNodeId x, GraphNodeId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(GraphNodeId x, GraphNodeId y)
        {
            return x.id != y.id;
        }

        public override string ToString()
        {
            // The flag bit is stripped before printing: a flagged id with low bits 7 prints "C#7",
            // and an unflagged 7 prints "#7".
            if( (id & FlagMask) != 0 )
            {
                var flaggedId = id & ~FlagMask;
                return "C#" + flaggedId.ToString(CultureInfo.InvariantCulture);
            } else
            {
                return "#" + id.ToString(CultureInfo.InvariantCulture);
            }
        }

        public bool Equals(GraphNodeId other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is GraphNodeId nodeId && Equals(nodeId);
        }

        public override int GetHashCode()
        {
            return id;
        }

        internal int ToInt32()
        {
            return id;
        }

        internal int RawId => id;
    }
}
