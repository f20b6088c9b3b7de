/*
 * Adds one entry's GC and full GC values into an aggregated entry. Derived classes supply the
 * entry's two compressed buffers and the count getters for their items; the base class decides
 * which item to use. In latest mode it takes each buffer's last item. Otherwise it takes the item
 * at the reference report index if that index is still in the buffer's expanded range, and marks
 * the group reduced when it is not and the buffer is reduced. A group counts as changed when its
 * buffer's LastChangeCount exceeds lastKnownReportCount.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public abstract class RealTimeGcAggregator<TEntry, TGcBufferItem, TFullGcBufferItem>
            where TGcBufferItem : IEquatable<TGcBufferItem>
            where TFullGcBufferItem : IEquatable<TFullGcBufferItem>
    {
        /// <summary>
        /// The report count the caller already has; the comparisons against LastChangeCount use it
        /// as a strict threshold.
        /// </summary>
        private readonly int lastKnownReportCount;

        /// <summary>
        /// The report index that GC values are read at when associateMemory is false.
        /// </summary>
        private readonly int referenceIndex;

        private readonly bool associateMemory;

        /// <summary>
        /// These hooks let one selection routine serve any entry type that has a GC and a full GC
        /// buffer.
        /// </summary>
        protected abstract CompressedBuffer<TGcBufferItem> GetGcBuffer(TEntry entry);
        protected abstract CompressedBuffer<TFullGcBufferItem> GetFullGcBuffer(TEntry entry);

        protected abstract ExtendedSize GetLiveCounts(ref TFullGcBufferItem item);

        protected abstract int GetDisposedInstancesCount(ref TFullGcBufferItem item);

        protected abstract int GetFinalizedInstancesCount(ref TGcBufferItem item);

        protected abstract int GetUndisposedInstancesCount(ref TGcBufferItem item);


        internal RealTimeGcAggregator(int averageReportIndex, bool associateMemory, int lastKnownReportCount)
        {
            this.referenceIndex = averageReportIndex;
            this.lastKnownReportCount = lastKnownReportCount;
            this.associateMemory = associateMemory;
        }

        internal void AggregateAverageGc(AggregatedRealTimeEntryData data, TEntry entry)
        {
            CompressedBuffer<TGcBufferItem> gcBuffer = GetGcBuffer(entry);
            CompressedBuffer<TFullGcBufferItem> fullGcBuffer = GetFullGcBuffer(entry);

            if (associateMemory)
            {
                // An empty buffer adds nothing, so the group stays absent and its getters return
                // null.
                if (gcBuffer.ExpandedCount > 0)
                {
                    var item = gcBuffer.LastItem;

                    data.AddGc(
                        GetUndisposedInstancesCount(ref item),
                        GetFinalizedInstancesCount(ref item),
                        gcBuffer.LastChangeCount > lastKnownReportCount);
                }

                if (fullGcBuffer.ExpandedCount > 0)
                {
                    var item = fullGcBuffer.LastItem;
                    var liveCounts = GetLiveCounts(ref item);
                    int disposedInstancesCount = GetDisposedInstancesCount(ref item);

                    data.AddFullGc(
                        liveCounts,
                        disposedInstancesCount,
                        fullGcBuffer.LastChangeCount > lastKnownReportCount);
                }
            }
            else
            {
                // Example: with LinearIndexBase 4 and ExpandedTotalCount 10, index 7 reads its
                // item, index 2 falls to the IsReduced branch, and index 12 adds nothing at all.
                if (referenceIndex >= gcBuffer.LinearIndexBase &&
                    referenceIndex < gcBuffer.ExpandedTotalCount)
                {
                    var item = gcBuffer[referenceIndex];

                    data.AddGc(
                        GetUndisposedInstancesCount(ref item),
                        GetFinalizedInstancesCount(ref item),
                         gcBuffer.LastChangeCount > lastKnownReportCount);
                }
                else if (gcBuffer.IsReduced)
                {
                    // Passing true marks the reduced group as changed, so the caller learns that
                    // values it may hold are no longer known.
                    data.AggregateReducedGc(true);
                }

                // Full GC data is checked the same way on its own buffer, so one group can be read
                // while the other is reduced or absent.
                if (referenceIndex >= fullGcBuffer.LinearIndexBase &&
                    referenceIndex < fullGcBuffer.ExpandedTotalCount)
                {
                    var item = fullGcBuffer[referenceIndex];
                    var liveCounts = GetLiveCounts(ref item);
                    var disposedInstances = GetDisposedInstancesCount(ref item);

                    data.AddFullGc(
                        liveCounts,
                        disposedInstances,
                        fullGcBuffer.LastChangeCount > lastKnownReportCount);
                }
                else if (fullGcBuffer.IsReduced)
                {
                    data.AggregateReducedFullGc(true);
                }
            }
        }


        /// <summary>
        /// Looks only at the change counters, whatever the mode; AggregateTypes uses it to select
        /// types.
        /// </summary>
        internal bool HasNewEntries(TEntry entry)
        {
            return GetGcBuffer(entry).LastChangeCount > lastKnownReportCount
                            || GetFullGcBuffer(entry).LastChangeCount > lastKnownReportCount;
        }
    }
}

namespace GaltaVan.Profiler.RealTime.Memory
{
    using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Binds the generic aggregator to managed type entries by reading their GcBuffer and
    /// FullGcBuffer and the counts stored in each item.
    /// </summary>
    internal class RealTimeManagedTypeGcAggregator : RealTimeGcAggregator<RealTimeTypeEntry, RealTimeTypeGcBufferItem, RealTimeTypeFullGcBufferItem>
    {
        internal RealTimeManagedTypeGcAggregator(int averageReportIndex, bool associateMemory, int lastKnownReportCount)
             : base(averageReportIndex, associateMemory, lastKnownReportCount)
        { }

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetGcBuffer(RealTimeTypeEntry entry)
        {
            return entry.GcBuffer;
        }

        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetFullGcBuffer(RealTimeTypeEntry entry)
        {
            return entry.FullGcBuffer;
        }
        /// <summary>
        /// Packs the item's live instance and byte counts into the ExtendedSize that AddFullGc
        /// expects.
        /// </summary>
        protected override ExtendedSize GetLiveCounts(ref RealTimeTypeFullGcBufferItem item)
        {
            return new ExtendedSize(item.LiveInstancesCount, item.LiveBytesCount);
        }
        protected override int GetDisposedInstancesCount(ref RealTimeTypeFullGcBufferItem item)
        {
            return item.DisposedInstancesCount;
        }
        protected override int GetFinalizedInstancesCount(ref RealTimeTypeGcBufferItem item)
        {
            return item.FinalizedInstancesCount;
        }
        protected override int GetUndisposedInstancesCount(ref RealTimeTypeGcBufferItem item)
        {
            return item.UndisposedInstancesCount;
        }
    }
}
