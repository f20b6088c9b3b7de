/*
 * Two delta collection cores that tell the shared IO-delta base which compressed buffer to read
 * and which count/byte pairs form an item's interval and total sizes. The type core reads
 * allocation counts and totals from type summary entries. The resource core reads from resource
 * entries and uses either the associated or the plain counts, chosen by a flag fixed at
 * construction.
 */
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Memory;
using GaltaVan.Application.UI.MemoryProfilerControls.Data;

namespace GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries
{
    internal sealed class RealTimeTypeDeltaCollectionCore : RealTimeIODeltaCollectionCore<RealTimeDeltaBufferItem>
    {
        internal override ExtendedSize GetIOSize(ref RealTimeDeltaBufferItem item) {
            return new ExtendedSize(item.AllocsCount, item.BytesCount);
        }

        internal override ExtendedSize GetTotalIOSize(ref RealTimeDeltaBufferItem item) {
            return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
        }

        internal override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry) {
            // The cast throws InvalidCastException if the entry is not a type summary entry.
            return ((RealTimeTypeSummaryEntry)entry).DeltaBuffer;
        }

        internal RealTimeTypeDeltaCollectionCore(RealTimeEntryGroup data) : base(data) { }
    }

    internal sealed class RealTimeResourceDeltaCollectionCore : RealTimeIODeltaCollectionCore<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// Set only in the constructor; it switches both size getters to the associated counts.
        /// </summary>
        bool m_Associated;

        internal override ExtendedSize GetIOSize(ref RealTimeResourceDeltaBufferItem item) {
            if (m_Associated)
                return new ExtendedSize(item.AllocedAssociatedInstancesCount, item.AllocedAssociatedBytesCount);
            else
                return new ExtendedSize(item.AllocedInstancesCount, item.AllocedBytesCount);
        }

        internal override ExtendedSize GetTotalIOSize(ref RealTimeResourceDeltaBufferItem item) {
            if (m_Associated)
                return new ExtendedSize(item.TotalAssociatedInstancesCount, item.TotalAssociatedBytesCount);
            else
                return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
        }

        internal override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(RealTimeDataEntry entry) {
            // The cast throws InvalidCastException if the entry is not a resource entry.
            return ((RealTimeResourceEntry)entry).DeltaBuffer;
        }

        internal RealTimeResourceDeltaCollectionCore(RealTimeEntryGroup data, bool associated) : base(data) {
            m_Associated = associated;
        }
    }
}
