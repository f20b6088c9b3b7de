/*
 * Sums garbage-collection snapshots across every entry of a CombinedRealTimeEntry. Live instances
 * and bytes come from each entry's full-GC buffer, and undisposed and finalized instance counts
 * come from its GC buffer. As in the delta combiner, values are cached and recomputed by
 * UpdateProperties on the first property read after m_needPropertiesUpdate is set, either by
 * NotifyDataChanged or by NotifyDataAppended when new live GC data may change them. For each entry
 * the item is taken from the last compressed position for live data, or from the position mapped
 * from the stored index otherwise. Entries whose data was removed by reduction set the reduced
 * flags. Derived classes choose the buffers and fields, and they can observe each item through the
 * Begin/Add/End hooks called during an update.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Takes two item types because GC and full-GC snapshots are kept in separate buffers with
    /// their own compression.
    /// </summary>
    abstract class RealTimeGcCombiner<TGcBufferItem, TFullGcBufferItem>
        where TGcBufferItem : ICompressedItem<TGcBufferItem>
        where TFullGcBufferItem : ICompressedItem<TFullGcBufferItem>
    {
        private CombinedRealTimeEntry m_combinedEntry;

        /// <summary>
        /// Cached results. Null means no entry had data at the requested position, or, for the
        /// undisposed and finalized counts, that full instance tracking is off.
        /// </summary>
        private int? m_nLiveInstances;
        private long? m_nLiveBytes;
        private int? m_nDisposedInstances;
        private int? m_nUndisposedInstances;
        private int? m_nFinalizedInstances;
        /// <summary>
        /// Set when an entry's buffer had no item at the requested position because reduction moved
        /// the buffer's start past it.
        /// </summary>
        private bool m_reducedFullGc;
        private bool m_reducedGc;

        /// <summary>
        /// The GC buffer may be null for an entry and the update then skips it; the full-GC buffer
        /// is used without a null check.
        /// </summary>
        protected abstract CompressedBuffer<TGcBufferItem> GetGcBuffer(RealTimeDataEntry entry);
        protected abstract CompressedBuffer<TFullGcBufferItem> GetFullGcBuffer(RealTimeDataEntry entry);

        protected abstract ExtendedSize GetLiveCounts(ref TFullGcBufferItem item);

        protected abstract int GetFinalizedInstancesCount(ref TGcBufferItem item);
        protected abstract int GetUndisposedInstancesCount(ref TGcBufferItem item);

        bool m_needPropertiesUpdate;
        bool m_hasFullInstanceTracking = true;

        internal RealTimeGcCombiner(CombinedRealTimeEntry combinedEntry)
        {
            this.m_combinedEntry = combinedEntry;
            // Starts dirty, so the first property read computes everything.
            m_needPropertiesUpdate = true;
        }

        internal bool HasFullInstanceTracking
        {
            get { return m_hasFullInstanceTracking; }
            set
            {
                // A change here does not mark the cache dirty. Turning tracking off only clears
                // the three tracking-dependent counts; live counts stay cached until the next
                // update.
                if (m_hasFullInstanceTracking != value)
                {
                    m_hasFullInstanceTracking = value;
                    if (!m_hasFullInstanceTracking)
                    {
                        m_nDisposedInstances = null;
                        m_nUndisposedInstances = null;
                        m_nFinalizedInstances = null;
                    }
                }
            }
        }

        /// <summary>
        /// Each getter recomputes all cached values together when the cache is dirty.
        /// </summary>
        internal int? LiveInstancesCount
        {
            get
            {
                CheckProperties();
                return m_nLiveInstances;
            }
        }

        internal long? LiveBytesCount
        {
            get
            {
                CheckProperties();
                return m_nLiveBytes;
            }
        }

        internal int? DisposedInstancesCount
        {
            get
            {
                CheckProperties();
                return m_nDisposedInstances;
            }
        }

        internal int? UndisposedInstancesCount
        {
            get
            {
                CheckProperties();
                return m_nUndisposedInstances;
            }
        }

        internal int? FinalizedInstancesCount
        {
            get
            {
                CheckProperties();
                return m_nFinalizedInstances;
            }
        }


        internal bool ReducedGc
        {
            get
            {
                CheckProperties();
                return m_reducedGc;
            }
        }

        internal bool ReducedFullGc
        {
            get
            {
                CheckProperties();
                return m_reducedFullGc;
            }
        }

        internal bool NotifyDataAppended()
        {
            // Returns true only when this call newly marks the cache dirty; it returns false if
            // the cache was already dirty or if no check fires.
            if (!m_needPropertiesUpdate)
            {
                for (int j = 0; j < m_combinedEntry.Count; j++)
                {
                    RealTimeEntriesReportGroup reportGroup = m_combinedEntry[j];

                    for (int i = 0; i < reportGroup.Count; i++)
                    {
                        if (reportGroup.BufferData.m_isLiveData)
                        {
                            RealTimeDataEntry entry = reportGroup[i];
                            // Only groups whose GC data changed with the latest report are
                            // examined.
                            if (reportGroup.BufferData.m_gcChanged)
                            {
                                // A missing cached value always forces a recompute, whether it
                                // came from no earlier data or from tracking being off, because
                                // there is no prior result to keep.
                                if (!m_nFinalizedInstances.HasValue)
                                {
                                    m_needPropertiesUpdate = true;
                                    return true;
                                }

                                CompressedBuffer<TGcBufferItem> gcBuffer = GetGcBuffer(entry);

                                // A last item with a ReportCount of 1 or less means the newest
                                // report began a new compressed item rather than extending the one
                                // already read, so the cached values may be stale.
                                if (gcBuffer != null && gcBuffer.GetAtCompressedIndex(gcBuffer.CompressedCount - 1).ReportCount <= 1)
                                {
                                    m_needPropertiesUpdate = true;
                                    return true;
                                }
                            }

                            if (reportGroup.BufferData.m_fullGcChanged)
                            {
                                if (!m_nLiveInstances.HasValue)
                                {
                                    m_needPropertiesUpdate = true;
                                    return true;
                                }

                                CompressedBuffer<TFullGcBufferItem> fullGcBuffer = GetFullGcBuffer(entry);
                                // The same test on the full-GC buffer, which is read here without
                                // the null check the GC buffer gets.
                                if (fullGcBuffer.GetAtCompressedIndex(fullGcBuffer.CompressedCount - 1).ReportCount <= 1)
                                {
                                    m_needPropertiesUpdate = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
                return m_needPropertiesUpdate;
            }
            return false;
        }

        internal void NotifyDataChanged()
        {
            m_needPropertiesUpdate = true;
        }

        private void CheckProperties()
        {
            if (m_needPropertiesUpdate)
            {
                UpdateProperties();
            }
        }

        private void UpdateProperties()
        {
            // The flag and the reduced flags are cleared first, so each run starts from scratch.
            m_needPropertiesUpdate = false;

            int nLiveInstances = 0;
            long nLiveBytes = 0;

            int nDisposedInstances = 0;
            int nUndisposedInstances = 0;
            int nFinalizedInstances = 0;

            bool anyGcAvailable = false;
            bool anyFullGcAvailable = false;

            this.m_reducedFullGc = false;
            this.m_reducedGc = false;

            // Hook order within one update: BeginUpdateProperties once, then AddGcItem or
            // AddFullGcItem for each item found, then EndUpdateProperties after the cached fields
            // are set.
            BeginUpdateProperties();

            for (int j = 0; j < m_combinedEntry.Count; j++)
            {
                RealTimeEntriesReportGroup reportGroup = m_combinedEntry[j];
                for (int i = 0; i < reportGroup.Count; i++)
                {
                    RealTimeDataEntry entry = reportGroup[i];

                    RealTimeBufferData bufferData = reportGroup.BufferData;
                    //Get the gc buffer data for this type
                    CompressedBuffer<TGcBufferItem> gcBuffer = this.GetGcBuffer(entry);
                    if (gcBuffer != null)
                    {
                        int curCompressedIndex;
                        if (bufferData.m_isLiveData)
                            curCompressedIndex = gcBuffer.CompressedCount - 1;
                        else
                        {
                            // In a historical view, LinearToItemIndex maps the stored linear GC
                            // index to a compressed item; a negative result means no item covers
                            // that index.
                            curCompressedIndex = gcBuffer.LinearToItemIndex(bufferData.m_gcIndex);
                        }

                        if (curCompressedIndex >= 0)
                        {
                            //Get the GC data at the current index
                            //If we have two different report intervals, we should still be able to show the GC values correctly.
                            TGcBufferItem item = gcBuffer.GetAtCompressedIndex(curCompressedIndex);
                            nUndisposedInstances += GetUndisposedInstancesCount(ref item);
                            nFinalizedInstances += GetFinalizedInstancesCount(ref item);

                            AddGcItem(ref item);
                            anyGcAvailable = true;
                        }
                        else if (gcBuffer.InitialLinearIndexBase < gcBuffer.LinearIndexBase)
                        {
                            // Only a buffer whose start has moved past its initial base counts as
                            // reduced; a negative index otherwise means no data yet and leaves the
                            // flag clear.
                            this.m_reducedGc = true;
                        }
                    }

                    CompressedBuffer<TFullGcBufferItem> fullGcBuffer = this.GetFullGcBuffer(entry);
                    int curFullGcCompressedIndex;
                    if (bufferData.m_isLiveData)
                        curFullGcCompressedIndex = fullGcBuffer.CompressedCount - 1;
                    else
                    {
                        // Full-GC data uses its own stored index, m_fullGcIndex, which is
                        // independent of m_gcIndex.
                        curFullGcCompressedIndex = fullGcBuffer.LinearToItemIndex(bufferData.m_fullGcIndex);
                    }

                    if (curFullGcCompressedIndex >= 0)
                    {
                        //Get the GC data at the current index
                        //If we have two different report intervals, we should still be able to show the GC values correctly.
                        TFullGcBufferItem item = fullGcBuffer.GetAtCompressedIndex(curFullGcCompressedIndex);
                        // Live counts are summed across entries whenever an item is found, whether
                        // or not instance tracking is on.
                        ExtendedSize extSize = GetLiveCounts(ref item);

                        nLiveInstances += extSize.InstancesCount;
                        nLiveBytes += extSize.BytesCount;

                        AddFullGcItem(ref item);
                        anyFullGcAvailable = true;
                    }
                    else if (fullGcBuffer.InitialLinearIndexBase < fullGcBuffer.LinearIndexBase)
                    {
                        this.m_reducedFullGc = true;
                    }
                }
            }

            // Live counts become available as soon as any entry supplies full-GC data; otherwise
            // the values in this block are set to null.
            if (anyFullGcAvailable)
            {
                m_nLiveInstances = nLiveInstances;
                m_nLiveBytes = nLiveBytes;
                if (this.m_hasFullInstanceTracking)
                {
                    m_nDisposedInstances = nDisposedInstances;
                }
            }
            else
            {
                m_nLiveInstances = null;
                m_nLiveBytes = null;
                m_nDisposedInstances = null;
            }

            // Undisposed and finalized counts also require full instance tracking, so with
            // tracking off they stay null even when GC items exist.
            if (anyGcAvailable && this.m_hasFullInstanceTracking)
            {
                m_nUndisposedInstances = nUndisposedInstances;
                m_nFinalizedInstances = nFinalizedInstances;
            }
            else
            {
                m_nUndisposedInstances = null;
                m_nFinalizedInstances = null;
            }

            this.EndUpdateProperties();
        }

        /// <summary>
        /// Empty hooks; the sealed subclasses here don't override them, so for these combiners they
        /// do nothing.
        /// </summary>
        protected virtual void BeginUpdateProperties()
        {
        }

        protected virtual void AddGcItem(ref TGcBufferItem item)
        {
        }

        protected virtual void AddFullGcItem(ref TFullGcBufferItem item)
        {
        }

        protected virtual void EndUpdateProperties()
        {
        }
    }

    /// <summary>
    /// Reads the GC and full-GC buffers of per-type entries.
    /// </summary>
    sealed class RealTimeTypeGcCombiner : RealTimeGcCombiner<RealTimeTypeGcBufferItem, RealTimeTypeFullGcBufferItem>
    {
        public RealTimeTypeGcCombiner(CombinedRealTimeTypeEntry data)
            : base(data)
        {
        }

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetGcBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeEntry)entry).GcBuffer;
        }

        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetFullGcBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeEntry)entry).FullGcBuffer;
        }

        protected override ExtendedSize GetLiveCounts(ref RealTimeTypeFullGcBufferItem item)
        {
            return new ExtendedSize(item.LiveInstancesCount, item.LiveBytesCount);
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

    /// <summary>
    /// Reads the same fields as the type combiner, but from summary entries; its constructor passes
    /// a RealTimeManagedStatistics to the base as its combined entry.
    /// </summary>
    sealed class RealTimeSummaryGcCombiner : RealTimeGcCombiner<RealTimeTypeGcBufferItem, RealTimeTypeFullGcBufferItem>
    {

        public RealTimeSummaryGcCombiner(RealTimeManagedStatistics data)
          : base(data)
        {
        }

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetGcBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeSummaryEntry)entry).GcBuffer;
        }

        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetFullGcBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeSummaryEntry)entry).FullGcBuffer;
        }

        protected override ExtendedSize GetLiveCounts(ref RealTimeTypeFullGcBufferItem item)
        {
            return new ExtendedSize(item.LiveInstancesCount, item.LiveBytesCount);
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
