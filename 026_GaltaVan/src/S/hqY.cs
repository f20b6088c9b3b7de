/*
 * Supplies the per-type GC buffer to the hqe series base. It reads GcBuffer from type entries and
 * builds hrP series for the two per-second rates.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace S
{
    internal sealed class hqY : hqe<GaltaVan.Profiler.RealTime.Memory.RealTimeTypeGcBufferItem>
    {
        internal hqY(heS parent)
            : base(parent)
        {
        }
        protected override CompressedBuffer<RealTimeTypeGcBufferItem> ay(RealTimeDataEntry entry)
        {
            // The entry must be a RealTimeTypeEntry, otherwise the cast throws
            // InvalidCastException.
            return ((RealTimeTypeEntry)entry).GcBuffer;
        }
        public override y.mo y(hex series, u.GE type, bool compress)
        {
            switch (type)
            {
                case u.GE.GcHandlePerSecond:
                case u.GE.PinnedObjectPerSecond:
                    return new hrP(this, type, series, compress);
                // GC handles per second and pinned objects per second both map to hrP. Every other
                // type throws.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
