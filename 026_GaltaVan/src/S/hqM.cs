using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace S
{
    /// <summary>
    /// Series source over the full-GC buffer of a type entry; only the three full-GC value kinds
    /// listed in y can be charted from it.
    /// </summary>
    internal sealed class hqM : hqe<GaltaVan.Profiler.RealTime.Memory.RealTimeTypeFullGcBufferItem>
    {
        internal hqM(heS parent)
            : base(parent)
        {
        }
        /// <summary>
        /// The cast assumes every entry handed here is a RealTimeTypeEntry; any other entry type
        /// throws InvalidCastException.
        /// </summary>
        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> ay(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeEntry)entry).FullGcBuffer;
        }
        /// <summary>
        /// Any value kind not listed below throws ArgumentException, so adding a kind means adding
        /// a case here.
        /// </summary>
        public override y.mo y(hex series, u.GE type, bool compress)
        {
            switch (type)
            {
                case u.GE.FreeObjectsSize:
                case u.GE.RefCountedMemory:
                case u.GE.TotalFreeObjectsSize:
                    return new hrt(this, type, series, compress);
                default:
                    throw new ArgumentException();
            }
        }
    }
}
