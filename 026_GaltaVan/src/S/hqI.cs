/*
 * Supplies the runtime full-GC buffer to the hqe series base. It reads FullGcReports from runtime
 * entries and builds an hrD series for the object reference count.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace S
{
    internal sealed class hqI : hqe<GaltaVan.Profiler.RealTime.Memory.RealTimeRuntimeFullGcBufferItem>
    {
        internal hqI(hqr parent)
            : base(parent)
        {
        }
        protected override CompressedBuffer<RealTimeRuntimeFullGcBufferItem> ay(RealTimeDataEntry entry)
        {
            // The entry must be a RealTimeRuntimeEntry, otherwise the cast throws
            // InvalidCastException.
            return ((RealTimeRuntimeEntry)entry).FullGcReports;
        }
        public override y.mo y(hex series, u.GE type, bool compress)
        {
            switch (type)
            {
                case u.GE.ObjectReferencesCount:
                    return new hrD(this, type, series, compress);
                default:
                    // ObjectReferencesCount is the only value type this buffer serves. Every other
                    // type throws.
                    throw new ArgumentException();
            }
        }
    }
}
