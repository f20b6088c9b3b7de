/*
 * Sums the delta buffers of every entry in every report group of a CombinedRealTimeEntry into
 * instance and byte totals and per-second allocation rates. The results are cached. Each property
 * calls CheckProperties, which reruns UpdateProperties only while m_needPropertiesUpdate is set.
 * NotifyDataChanged always sets that flag, HasFullInstanceTracking sets it when its value changes,
 * and NotifyDataAppended sets it only when new live data may alter the averaged values. For each
 * entry, UpdateProperties reads either the newest item (live data) or the item at the stored delta
 * index, and GetAllocationCounts sums per-report deltas over the averaging window and divides by
 * its duration. The sealed subclasses choose which buffer to read and which item fields count as
 * allocations and as totals.
 */
using System;
using System.Linq;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Generic over the buffer item type, so one aggregation routine serves type, summary and
    /// resource buffers; derived classes map an entry to its buffer and an item to its counts.
    /// </summary>
    abstract class RealTimeDeltaCombiner<TBufferItem> 
        where TBufferItem : ICompressedItem<TBufferItem>
    {
        /// <summary>
        /// Supplies the report groups and entries that are summed on each update; it is set once in
        /// the constructor.
        /// </summary>
        private CombinedRealTimeEntry m_combinedEntry;

        /// <summary>
        /// Cached results. Null means no entry supplied a value, or, for the totals, that instance
        /// tracking is off; callers thus see "not available" rather than zero.
        /// </summary>
        private int? m_nTotalInstances;
        private long? m_nTotalBytes;
        private double? m_allocsPerSec;
        private double? m_bytesPerSec;
        /// <summary>
        /// Both are set during an update when an entry's data at the requested position was removed
        /// by reduction; m_reducedAllocs alone is also set when only the averaging window could not
        /// be covered.
        /// </summary>
        private bool m_reducedDelta;
        private bool m_reducedAllocs;

        /// <summary>
        /// Dirty flag for the cache; the constructor sets it, so the first property read computes
        /// everything.
        /// </summary>
        bool m_needPropertiesUpdate;

        /// <summary>
        /// Force derived classes to implement these methods.
        /// Hopefully they'll be optimized down to direct calls by the jitter.
        /// </summary>
        abstract internal CompressedBuffer<TBufferItem> GetBuffer(RealTimeDataEntry entry);

        /// <summary>
        /// GetAllocationCount returns per-report allocation deltas that are summed across the
        /// averaging window; GetTotalCount returns running totals taken from a single item.
        /// </summary>
        abstract internal ExtendedSize GetAllocationCount(ref TBufferItem item);
        abstract internal ExtendedSize GetTotalCount(ref TBufferItem item);

        bool m_hasFullInstanceTracking = true;

        internal RealTimeDeltaCombiner(CombinedRealTimeEntry combinedEntry)
        {
            this.m_combinedEntry = combinedEntry;
            m_needPropertiesUpdate = true;
        }

        internal bool HasFullInstanceTracking
        {
            get { return m_hasFullInstanceTracking; }
            // Only a real change marks the cache dirty. Turning tracking off also clears the
            // totals at once, and later updates keep them null because no total is accumulated
            // without tracking.
            set
            {
                if (m_hasFullInstanceTracking != value)
                {
                    m_hasFullInstanceTracking = value;
                    m_needPropertiesUpdate = true;
                    if (!m_hasFullInstanceTracking)
                    {
                        m_nTotalInstances = null;
                        m_nTotalBytes = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads are lazy: the first read after the cache is marked dirty recomputes all six cached
        /// values together.
        /// </summary>
        internal int? TotalInstancesCount
        {
            get
            {
                CheckProperties();
                return m_nTotalInstances;
            }
        }

        internal long? TotalBytesCount
        {
            get
            {
                CheckProperties();
                return m_nTotalBytes;
            }
        }

        internal double? AllocsPerSec
        {
            get
            {
                CheckProperties();
                return m_allocsPerSec;
            }
        }

        internal double? BytesPerSec
        {
            get
            {
                CheckProperties();
                return m_bytesPerSec;
            }
        }


        internal bool ReducedAllocs
        {
            get
            {
                CheckProperties();
                return m_reducedAllocs;
            }
        }

        internal bool ReducedDelta
        {
            get
            {
                CheckProperties();
                return m_reducedDelta;
            }
        }


        /// <summary>
        /// Returns true only when this call itself marks the cache dirty. If the cache is already
        /// dirty it returns false, and the return after the loops is also false because the flag is
        /// still clear there.
        /// </summary>
        internal bool NotifyDataAppended()
        {
            if (!m_needPropertiesUpdate)
            {
                for (int j = 0; j < m_combinedEntry.Count; j++)
                {
                    RealTimeEntriesReportGroup reportGroup = m_combinedEntry[j];
                    RealTimeBufferData bufferData = reportGroup.BufferData;
                    // Only live groups take appended data; a group showing a fixed historical
                    // index is unaffected by appends.
                    if (bufferData.m_isLiveData)
                    {
                        for (int i = 0; i < reportGroup.Count; i++)
                        {
                            RealTimeDataEntry entry = reportGroup[i];

                            //Get the delta buffer data for this type
                            CompressedBuffer<TBufferItem> deltaBuffer = GetBuffer(entry);
                            // The ReportCount of the last compressed item is the number of
                            // consecutive reports that item covers.
                            int nAveragingReports = deltaBuffer.LastItem.ReportCount;

                            // If the last item covers more reports than the averaging window and
                            // than the previous count plus one, the window ending at the newest
                            // report lies inside that single item. Its sum is then still delta
                            // times window length, so nothing is recomputed. Example: with window
                            // 5 and previous count 5, an item spanning 8 reports skips the update,
                            // while one spanning 3 triggers it.
                            if (nAveragingReports <= bufferData.m_nAveragingReports ||
                                nAveragingReports <= bufferData.m_nPrevAveragingReports + 1)
                            {
                                m_needPropertiesUpdate = true;
                                return true;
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
            // The flag is cleared and the reduction flags are reset first, so each run recomputes
            // them from scratch.
            this.m_needPropertiesUpdate = false;
            this.m_reducedDelta = false;
            this.m_reducedAllocs = false;

            // These flags separate "no entry had data", which gives null, from a genuine sum of
            // zero.
            bool bAnyTotalAvailable = false;
            bool bAnyAvailable = false;
            int nTotalInstances = 0;
            long nTotalBytes = 0;
            double allocsPerSec = 0, bytesPerSec = 0;

            for (int j = 0; j < m_combinedEntry.Count; j++)
            {
                RealTimeEntriesReportGroup reportGroup = m_combinedEntry[j];
                for (int i = 0; i < reportGroup.Count; i++)
                {
                    RealTimeDataEntry entry = reportGroup[i];

                    RealTimeBufferData bufferData = reportGroup.BufferData;
                    //Get the delta buffer data for this type
                    CompressedBuffer<TBufferItem> deltaBuffer = GetBuffer(entry);

                    CompressedIndices bufferIndices;
                    // Live data reads the newest item; otherwise the item at the stored
                    // m_deltaIndex position is used.
                    if (bufferData.m_isLiveData)
                        bufferIndices = deltaBuffer.GetLastCompressedIndices();
                    else
                        bufferIndices = deltaBuffer.GetCompressedIndices(bufferData.m_deltaIndex);

                    // A negative compressed index means no item exists at that position.
                    if (bufferIndices.CompressedIndex >= 0)
                    {
                        //Calculation of total:
                        //Last entry of the delta buffer contains the current total
                        TBufferItem item = deltaBuffer.GetAtCompressedIndex(bufferIndices.CompressedIndex);

                        // Totals are summed only with full instance tracking; without it
                        // bAnyTotalAvailable stays false and the totals end up null.
                        if (this.m_hasFullInstanceTracking)
                        {
                            ExtendedSize extSize = GetTotalCount(ref item);
                            //Just sum the totals
                            nTotalInstances += extSize.InstancesCount;
                            nTotalBytes += extSize.BytesCount;
                            bAnyTotalAvailable = true;
                        }

                        // An entry whose window cannot be computed is left out of the rates and
                        // flagged through m_reducedAllocs, so the rates may cover only some
                        // entries.
                        if (GetAllocationCounts(deltaBuffer, bufferData, 
                           bufferIndices, out double addInstances, out double addBytes))
                        {
                            allocsPerSec += addInstances;
                            bytesPerSec += addBytes;
                            bAnyAvailable = true;
                        }
                        else
                            this.m_reducedAllocs = true;
                    }
                    else if (deltaBuffer.InitialLinearIndexBase < deltaBuffer.LinearIndexBase)
                    {
                        // Data reduction done, so the data has been removed.
                        this.m_reducedAllocs = this.m_reducedDelta = true;
                    }
                }
            }

            if (bAnyTotalAvailable)
            {
                m_nTotalInstances = nTotalInstances;
                m_nTotalBytes = nTotalBytes;
            }
            else
            {
                m_nTotalInstances = null;
                m_nTotalBytes = null;
            }

            if (bAnyAvailable)
            {
                m_allocsPerSec = allocsPerSec;
                m_bytesPerSec = bytesPerSec;
            }
            else
            {
                m_allocsPerSec = null;
                m_bytesPerSec = null;
            }
        }

        /// <summary>
        /// Gets the instances and bytes per second for the entry and time interval stored in the rtData.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="rtData"></param>
        /// <param name="bufferIndices"></param>
        /// <param name="instancesPerSec"></param>
        /// <param name="bytesPerSec"></param>
        /// <returns>
        /// True if the result was calculated. False is the data needed is not available.
        /// </returns>
        private bool GetAllocationCounts(CompressedBuffer<TBufferItem> buffer,
            RealTimeBufferData rtData, CompressedIndices bufferIndices,
            out double instancesPerSec, out double bytesPerSec)
        {
            //Calculate average allocs per second for the interval [rtData.m_deltaIndex - 1, rtData.m_deltaIndex]
            //We do this by summing the allocations over the interval, revalidate, divide by the time interval length.
            //Get the time interval
            TimeCollection times = rtData.RealTimeData.AccumulatedReportTimes;

            // nReports and timeSpan start as the configured averaging window and are narrowed
            // below when the buffer starts later.
            int nReports = rtData.m_nAveragingReports;
            double timeSpan = rtData.m_averagingTime;

            //The last index is the final index
            int lastIndex = bufferIndices.ExpandedIndex;
            // Example: ExpandedIndex 10 with 5 averaging reports gives firstIndex 5, so the window
            // covers reports 6 through 10.
            int firstIndex = lastIndex - (rtData.m_nAveragingReports);

            int bufferFirstIndex = buffer.LinearIndexBase;
            //delta buffer is fixed at the low point, so if the kept interval is less than the actual interval, 
            //we must assume the buffer contains the same value through the gap.
            if (firstIndex < bufferFirstIndex)
            {
                // A reduced buffer can't supply a shortened window, so the entry is reported as
                // unavailable, with NaN rates and a false result.
                if (buffer.IsReduced)
                {
                    instancesPerSec = Double.NaN;
                    bytesPerSec = Double.NaN;
                    return false;
                }
                //Algorithm will work if we just set nReports and timeSpan to the actual data available. Typically this the end of an interval, where the user
                //has moved the limit line past the start of the data.
                nReports = lastIndex - bufferFirstIndex;
                // Continuing the example, a LinearIndexBase of 8 gives nReports 2 and a span of
                // times[10] minus times[8], so the rate uses only the reports actually held.
                timeSpan = times[lastIndex] - times[bufferFirstIndex];
            }
            int totalInstances = 0;
            long totalBytes = 0;

            // nReports is zero when lastIndex equals LinearIndexBase; the rates are then zero but
            // still count as available.
            if (nReports > 0)
            {
                int compressedIndex = bufferIndices.CompressedIndex;

                int subIndex = bufferIndices.ReportSubIndex;
                // ReportSubIndex is the position of the selected report within its compressed
                // item, so subIndex + 1 of that item's reports lie at or before it; the count is
                // capped by the window length.
                int compressedReports = Math.Min(nReports, subIndex + 1);

                //Calculate the total for this interval we do this by summing the sum of the instances/bytes over the entries. How many values there is reference
                //depends on the ReportCount/the averaging reports count etc.
                TBufferItem item = buffer.GetAtCompressedIndex(compressedIndex);
                // Walks backwards one compressed item per pass, adding each item's per-report
                // delta times the number of its reports inside the window. Example: window 5 and
                // subIndex 1 take 2 reports of the current item, then a previous item with
                // ReportCount 4 supplies the other 3, giving 2·d0 + 3·d1.
                while (true)
                {
                    ExtendedSize extSize = GetAllocationCount(ref item);
                    totalInstances += extSize.InstancesCount * compressedReports;
                    totalBytes += extSize.BytesCount * compressedReports;

                    nReports -= compressedReports;

                    if (nReports <= 0)
                        break;

                    compressedIndex--;

                    //Get the next delta entry, containing the delta for the next range of reports.
                    item = buffer.GetAtCompressedIndex(compressedIndex);

                    compressedReports = Math.Min(nReports, item.ReportCount);
                }

                // The division is in double, so a zero timeSpan yields infinity or NaN rather than
                // an exception.
                instancesPerSec = totalInstances / timeSpan;
                bytesPerSec = totalBytes / timeSpan;
            }
            else
            {
                //This may justs happen when at a limitline
                instancesPerSec = 0;
                bytesPerSec = 0;
            }

            return true;
        }
    }

    sealed class RealTimeTypeDeltaCombiner : RealTimeDeltaCombiner<RealTimeDeltaBufferItem>
    {
        internal RealTimeTypeDeltaCombiner(CombinedRealTimeTypeEntry data)
            : base(data)
        {
        }

        internal override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Each subclass casts the entry to the concrete entry type that owns its buffer; an
            // entry of another type throws InvalidCastException.
            return ((GaltaVan.Profiler.RealTime.Memory.RealTimeTypeEntry)entry).DeltaBuffer;
        }

        internal override ExtendedSize GetAllocationCount(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.AllocsCount, item.BytesCount);
        }

        internal override ExtendedSize GetTotalCount(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
        }
    }

    /// <summary>
    /// Reads the same item fields as the type combiner, but from the delta buffers of summary
    /// entries.
    /// </summary>
    sealed class RealTimeSummaryDeltaCombiner : RealTimeDeltaCombiner<RealTimeDeltaBufferItem>
    {
        internal RealTimeSummaryDeltaCombiner(CombinedRealTimeEntry data)
            : base(data)
        {
        }

        internal override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            return ((GaltaVan.Profiler.RealTime.Memory.RealTimeTypeSummaryEntry)entry).DeltaBuffer;
        }

        internal override ExtendedSize GetAllocationCount(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.AllocsCount, item.BytesCount);
        }

        internal override ExtendedSize GetTotalCount(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
        }
    }

    sealed class RealTimeResourceDeltaCombiner : RealTimeDeltaCombiner<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// Fixed at construction; it makes both GetAllocationCount and GetTotalCount return the
        /// associated counts instead of the resource's own.
        /// </summary>
        bool m_associatedData;

        internal RealTimeResourceDeltaCombiner(CombinedRealTimeEntry data, bool associatedData)
            : base(data)
        {
            this.m_associatedData = associatedData;
        }

        internal override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeResourceEntry)entry).DeltaBuffer;
        }

        internal override ExtendedSize GetAllocationCount(ref RealTimeResourceDeltaBufferItem item)
        {
            if (m_associatedData)
            {
                return new ExtendedSize(item.AllocedAssociatedInstancesCount, item.AllocedAssociatedBytesCount);
            }
            else
            {
                return new ExtendedSize(item.AllocedInstancesCount, item.AllocedBytesCount);
            }
        }

        internal override ExtendedSize GetTotalCount(ref RealTimeResourceDeltaBufferItem item)
        {
            if (m_associatedData)
            {
                return new ExtendedSize(item.TotalAssociatedInstancesCount, item.TotalAssociatedBytesCount);
            }
            else
            {
                return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
            }
        }
    }
}
