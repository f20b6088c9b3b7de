/*
 * Computes and caches life-cycle totals for an instance group by summing, over every entry of
 * every target, the GC item and full-GC item at each target's position. Reads are lazy: each
 * getter calls EnsureUpdated, which recomputes only while m_Dirty is set. m_Dirty is set at
 * construction, by Invalidate, or by CheckNeedsUpdate. Counts are held as boxed objects so null
 * can mean no data, and the delta-based counts are also null while IncludeDeltaStatistics is off.
 * Subclasses supply the buffers and the item fields; the type subclass reads live counts from
 * full-GC items and finalized and undisposed counts from GC items.
 */
using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Memory;
using GaltaVan.Application.UI.MemoryProfilerControls.Data;

namespace GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries
{
    /// <summary>
    /// Sums the life-cycle statistics of an instance group over all its targets.
    /// </summary>
    internal abstract class RealTimeLifeCycleCore<TGcItem, TFullGcItem>
        where TGcItem : ICompressedItem<TGcItem>
        where TFullGcItem : ICompressedItem<TFullGcItem>
    {
        private RealTimeEntryGroup m_Group;
        /// <summary>
        /// Boxed int total; null when no entry had full-GC data at its target's position.
        /// </summary>
        private object m_LiveInstances;
        /// <summary>
        /// Boxed long total of live bytes, null under the same condition as the live instance
        /// count.
        /// </summary>
        private object m_LiveBytes;
        private object m_DisposedInstances;
        private object m_UndisposedInstances;
        private object m_FinalizedInstances;
        /// <summary>
        /// Set when a target's full-GC index lies before the buffer's InitialialLinearIndexBase and
        /// no item was found for it.
        /// </summary>
        private bool m_FullGcDataTruncated;
        /// <summary>
        /// Set when a target's GC index lies before the delta buffer's InitialialLinearIndexBase
        /// and no item was found for it.
        /// </summary>
        private bool m_GcDataTruncated;
        private bool m_Dirty;
        private bool m_IncludeDeltaStatistics;

        protected abstract CompressedBuffer<TGcItem> GetDeltaBuffer(RealTimeDataEntry entry);
        protected abstract CompressedBuffer<TFullGcItem> GetFullBuffer(RealTimeDataEntry entry);
        protected abstract ExtendedSize GetFullSize(ref TFullGcItem item);
        /// <summary>
        /// The value is summed into the finalized count.
        /// </summary>
        protected abstract int GetDeltaCount1(ref TGcItem item);
        /// <summary>
        /// The value is summed into the undisposed count.
        /// </summary>
        protected abstract int GetDeltaCount2(ref TGcItem item);

        internal RealTimeLifeCycleCore(RealTimeEntryGroup group) {
            m_IncludeDeltaStatistics = true;
            m_Group = group;
            m_Dirty = true;
        }

        internal bool IncludeDeltaStatistics {
            get { return m_IncludeDeltaStatistics; }
            // Turning this off clears the three delta-based counts at once. Turning it on does not
            // mark the data dirty, so those counts stay null until something else invalidates it.
            set {
                if (m_IncludeDeltaStatistics != value) {
                    m_IncludeDeltaStatistics = value;
                    if (!m_IncludeDeltaStatistics) {
                        m_DisposedInstances = null;
                        m_UndisposedInstances = null;
                        m_FinalizedInstances = null;
                    }
                }
            }
        }

        internal object LiveInstancesCount {
            get {
                EnsureUpdated();
                return m_LiveInstances;
            }
        }

        internal object LiveBytesCount {
            get {
                EnsureUpdated();
                return m_LiveBytes;
            }
        }

        internal object DisposedInstancesCount {
            get {
                EnsureUpdated();
                return m_DisposedInstances;
            }
        }

        internal object UndisposedInstancesCount {
            get {
                EnsureUpdated();
                return m_UndisposedInstances;
            }
        }

        internal object FinalizedInstancesCount {
            get {
                EnsureUpdated();
                return m_FinalizedInstances;
            }
        }

        internal bool HasTruncatedGcData {
            get {
                EnsureUpdated();
                return m_GcDataTruncated;
            }
        }

        internal bool HasTruncatedFullGcData {
            get {
                EnsureUpdated();
                return m_FullGcDataTruncated;
            }
        }

        /// <summary>
        /// Only final targets are examined. Returns true and marks the cache dirty when a target's
        /// GC or full-GC index changed and either the matching cached count is null or the buffer's
        /// last compressed item has ReportCount &lt;= 1. If the cache is already dirty it returns
        /// false without scanning.
        /// </summary>
        internal bool CheckNeedsUpdate() {
            if (m_Dirty)
                return false;

            for (int targetIndex = 0; targetIndex < m_Group.TargetCount; targetIndex++) {
                RealTimeTargetEntrySet target = m_Group[targetIndex];
                for (int entryIndex = 0; entryIndex < target.EntryCount; entryIndex++) {
                    if (!target.TargetData.IsFinalTarget)
                        continue;

                    RealTimeDataEntry entry = target[entryIndex];
                    if (target.TargetData.GcIndexChanged) {
                        if (m_FinalizedInstances == null) {
                            m_Dirty = true;
                            return true;
                        }
                        CompressedBuffer<TGcItem> gcBuffer = GetDeltaBuffer(entry);
                        if (gcBuffer.GetAtCompressedIndex(gcBuffer.CompressedCount - 1).ReportCount <= 1) {
                            m_Dirty = true;
                            return true;
                        }
                    }
                    if (target.TargetData.FullGcIndexChanged) {
                        if (m_LiveInstances == null) {
                            m_Dirty = true;
                            return true;
                        }
                        CompressedBuffer<TFullGcItem> fullBuffer = GetFullBuffer(entry);
                        if (fullBuffer.GetAtCompressedIndex(fullBuffer.CompressedCount - 1).ReportCount <= 1) {
                            m_Dirty = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal void Invalidate() {
            m_Dirty = true;
        }

        private void EnsureUpdated() {
            if (m_Dirty)
                UpdateStatistics();
        }

        private void UpdateStatistics() {
            // The flag is cleared first; all truncation flags and subclass stats are then rebuilt
            // from zero.
            m_Dirty = false;
            int liveInstances = 0;
            long liveBytes = 0;
            int disposedInstances = 0;
            int undisposedInstances = 0;
            int finalizedInstances = 0;
            bool haveFullData = false;
            bool haveDeltaData = false;
            m_FullGcDataTruncated = false;
            m_GcDataTruncated = false;
            ResetStats();

            for (int targetIndex = 0; targetIndex < m_Group.TargetCount; targetIndex++) {
                RealTimeTargetEntrySet target = m_Group[targetIndex];
                for (int entryIndex = 0; entryIndex < target.EntryCount; entryIndex++) {
                    RealTimeDataEntry entry = target[entryIndex];
                    RealTimeAllocationTargetData targetData = target.TargetData;

                    CompressedBuffer<TGcItem> deltaBuffer = GetDeltaBuffer(entry);
                    // Entries without a delta buffer contribute nothing to the delta counts.
                    if (deltaBuffer != null) {
                        // A final target reads the buffer's last compressed item; otherwise
                        // GcIndex is mapped to a compressed item index, and a negative result
                        // means no item covers that position.
                        int itemIndex = targetData.IsFinalTarget
                            ? deltaBuffer.CompressedCount - 1
                            : deltaBuffer.LinearToItemIndex(targetData.GcIndex);

                        if (itemIndex >= 0) {
                            TGcItem item = deltaBuffer.GetAtCompressedIndex(itemIndex);
                            undisposedInstances += GetDeltaCount2(ref item);
                            finalizedInstances += GetDeltaCount1(ref item);
                            UpdateGcStats(ref item);
                            haveDeltaData = true;
                        }
                        else if (targetData.GcIndex < deltaBuffer.InitialialLinearIndexBase) {
                            m_GcDataTruncated = true;
                        }
                    }

                    CompressedBuffer<TFullGcItem> fullBuffer = GetFullBuffer(entry);
                    // The full-GC buffer is selected the same way, using FullGcIndex; it is read
                    // without a null check.
                    int fullItemIndex = targetData.IsFinalTarget
                        ? fullBuffer.CompressedCount - 1
                        : fullBuffer.LinearToItemIndex(targetData.FullGcIndex);

                    if (fullItemIndex >= 0) {
                        TFullGcItem fullItem = fullBuffer.GetAtCompressedIndex(fullItemIndex);
                        ExtendedSize size = GetFullSize(ref fullItem);
                        liveInstances += size.InstancesCount;
                        liveBytes += size.BytesCount;
                        UpdateFullGcStats(ref fullItem);
                        haveFullData = true;
                    }
                    else if (targetData.FullGcIndex < fullBuffer.InitialialLinearIndexBase) {
                        m_FullGcDataTruncated = true;
                    }
                }
            }

            // Live figures appear only if at least one entry had full-GC data at its position;
            // otherwise they are set to null.
            if (haveFullData) {
                m_LiveInstances = liveInstances;
                m_LiveBytes = liveBytes;
                if (m_IncludeDeltaStatistics)
                    m_DisposedInstances = disposedInstances;
            }
            else {
                m_LiveInstances = null;
                m_LiveBytes = null;
                m_DisposedInstances = null;
            }

            // Undisposed and finalized counts need both some delta data and
            // IncludeDeltaStatistics; otherwise they are null.
            if (haveDeltaData && m_IncludeDeltaStatistics) {
                m_UndisposedInstances = undisposedInstances;
                m_FinalizedInstances = finalizedInstances;
            }
            else {
                m_UndisposedInstances = null;
                m_FinalizedInstances = null;
            }
        }

        /// <summary>
        /// Hook called at the start of every recompute so subclass figures restart before items are
        /// summed.
        /// </summary>
        protected virtual void ResetStats() {
        }

        /// <summary>
        /// Called once for each GC item included in the sums, after the base has added its counts.
        /// </summary>
        protected virtual void UpdateGcStats(ref TGcItem item) {
        }

        /// <summary>
        /// Called once for each full-GC item included in the sums, after the live counts are added.
        /// </summary>
        protected virtual void UpdateFullGcStats(ref TFullGcItem item) {
        }

        protected virtual void OnInvalidated() {
        }
    }

    internal sealed class RealTimeTypeLifeCycleCore : RealTimeLifeCycleCore<RealTimeTypeGcBufferItem, RealTimeTypeFullGcBufferItem>
    {
        /// <summary>
        /// The summary itself serves as the entry group whose targets and entries are summed.
        /// </summary>
        public RealTimeTypeLifeCycleCore(RealTimeTypeSummary summary) : base(summary) { }

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetDeltaBuffer(RealTimeDataEntry entry) {
            // The cast throws InvalidCastException if the entry is not a type entry.
            return ((RealTimeTypeEntry)entry).GcBuffer;
        }

        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetFullBuffer(RealTimeDataEntry entry) {
            return ((RealTimeTypeEntry)entry).FullGcBuffer;
        }

        protected override ExtendedSize GetFullSize(ref RealTimeTypeFullGcBufferItem item) {
            return new ExtendedSize(item.LiveInstancesCount, item.LiveBytesCount);
        }

        protected override int GetDeltaCount1(ref RealTimeTypeGcBufferItem item) {
            return item.FinalizedInstancesCount;
        }

        protected override int GetDeltaCount2(ref RealTimeTypeGcBufferItem item) {
            return item.UndisposedInstancesCount;
        }
    }
}
