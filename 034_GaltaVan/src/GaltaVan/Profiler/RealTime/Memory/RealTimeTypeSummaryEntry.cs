/*
 * Sums the latest items of many per-type entries into one summary history with the same three
 * buffers. The Incorporate methods add a type entry's last delta, GC or full-GC item into pending
 * fields. Each CreateAggregate method writes those sums as one buffer item and then zeroes them,
 * so all types must be incorporated before the matching create call. Trimming, sizing, seeding and
 * serialization follow the same rules as the type entry, except that SerializeLastItem adjusts
 * only the delta index.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using System;
using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public partial class RealTimeTypeSummaryEntry : RealTimeDataEntry
    {
        private readonly RealTimeDeltaBuffer _deltaBuffer;
        private readonly RealTimeTypeGcBuffer _gcBuffer;
        private readonly RealTimeTypeFullGcBuffer _fullGcBuffer;
        /// <summary>
        /// Pending delta sums, cleared by CreateAggregateDeltaBufferItem.
        /// </summary>
        private int _newInstances;
        private long _newTotalBytes;
        private int _newReferences;
        private long _newTotalRefBytes;
        /// <summary>
        /// Pending GC sums, cleared by CreateAggregateGcBufferItem.
        /// </summary>
        private int _undisposedInstances;
        private int _finalizedInstances;
        /// <summary>
        /// Pending full-GC sums, cleared by CreateAggregateFullGcBufferItem.
        /// </summary>
        private int _liveInstances;
        private long _liveBytes;
        private int _collectionCount;

        /// <summary>
        /// With analysisIndex 5, the delta buffer starts at base 4 with a zero item at 4 as a
        /// baseline.
        /// </summary>
        internal RealTimeTypeSummaryEntry(int analysisIndex, IRealTimeDataHandler handler)
            : base(handler)
        {
            _deltaBuffer = new RealTimeDeltaBuffer(analysisIndex - 1);
            // Make sure delta buffer is never empty. Just to make it eaiser to calculate derived values.
            _deltaBuffer.SetItem(analysisIndex - 1, default(RealTimeDeltaBufferItem));

            _gcBuffer = new RealTimeTypeGcBuffer(0);
            _fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
        }

        /// <summary>
        /// All three buffers start empty at base 0.
        /// </summary>
        internal RealTimeTypeSummaryEntry(IRealTimeDataHandler handler)
            : base(handler)
        {
            _deltaBuffer = new RealTimeDeltaBuffer(0);
            _gcBuffer = new RealTimeTypeGcBuffer(0);
            _fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
        }




        /// <summary>
        /// Returns true at the first buffer, checked delta, GC, then full-GC, whose positive excess
        /// over the count to keep reaches its last compressed item's ReportCount; for example,
        /// total 50 with 40 kept gives excess 10, which needs ReportCount 10 or less.
        /// </summary>
        internal bool CheckReduce(int remainingItemCount, int trashRemainingItemCount,
            int fullGcRemainingItemCount)
        {
            int allowedDeltaExcess = _deltaBuffer.ExpandedTotalCount - remainingItemCount;
            if (allowedDeltaExcess > 0 && _deltaBuffer.ExpandedCount > 0)
            {
                if (allowedDeltaExcess >= _deltaBuffer.GetAtCompressedIndex(_deltaBuffer.CompressedCount - 1).ReportCount)
                    return true;
            }

            int allowedTrashExcess = _gcBuffer.ExpandedTotalCount - trashRemainingItemCount;
            if (allowedTrashExcess > 0 && _gcBuffer.ExpandedCount > 0)
            {
                if (allowedTrashExcess >= _gcBuffer.GetAtCompressedIndex(_gcBuffer.CompressedCount - 1).ReportCount)
                    return true;
            }

            int allowedObsExcess = _fullGcBuffer.ExpandedTotalCount - fullGcRemainingItemCount;
            if (allowedObsExcess > 0 && _fullGcBuffer.ExpandedCount > 0)
            {
                if (allowedObsExcess >= _fullGcBuffer.GetAtCompressedIndex(_fullGcBuffer.CompressedCount - 1).ReportCount)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the type entry: the delta total is always set, while GC and full-GC totals
        /// change only when those buffers hold compressed items.
        /// </summary>
        internal void UpdateItemCoutns(AnalysisSummaryEntry item)
        {
            _deltaBuffer.ExpandedTotalCount = item.ItemCount;

            if (_gcBuffer.CompressedCount > 0)
                _gcBuffer.ExpandedTotalCount = item.FinalizationBufferItemCount;
            if (_fullGcBuffer.CompressedCount > 0)
                _fullGcBuffer.ExpandedTotalCount = item.FullGcItemCount;
        }

        /// <summary>
        /// Reads happen in the same order the buffers are written by SerializeLastItem.
        /// </summary>
        internal void SerializeData(BufferReader reader, bool current, int index)
        {
            _deltaBuffer.Read(reader, current, index);

            _gcBuffer.Read(reader, current, index);
            _fullGcBuffer.Read(reader, current, index);
        }

        /// <summary>
        /// Only the delta index is stepped back, and it is compared with the current
        /// LinearIndexBase, which Reduce may have raised. Example: base 9 and ItemCount 10 write
        /// from 9. GC and full-GC use the raw summary counts.
        /// </summary>
        internal void SerializeLastItem(BinaryWriter writer, AnalysisSummaryEntry summaryEntry)
        {
            if (summaryEntry != null)
            {
                int deltaIndex = summaryEntry.ItemCount;
                if (deltaIndex == _deltaBuffer.LinearIndexBase + 1)
                    deltaIndex--; // Include last item if not included in _deltaBuffer
                _deltaBuffer.Write(writer, true, deltaIndex);
                _gcBuffer.Write(writer, true, summaryEntry.FinalizationBufferItemCount);
                _fullGcBuffer.Write(writer, true, summaryEntry.FullGcItemCount);
            }
            else
            {
                _deltaBuffer.Write(writer, false, 0);
                _gcBuffer.Write(writer, false, 0);
                _fullGcBuffer.Write(writer, false, 0);
            }
        }

        internal int CompressedSize
        {
            // 1 delta, 2 GC and 1 full-GC compressed items give 28 + 24 + 20 = 72.
            get { return _deltaBuffer.CompressedCount * 28 + _gcBuffer.CompressedCount * 12 + _fullGcBuffer.CompressedCount * 20; }
        }

        internal int ExpandedSize
        {
            get { return _deltaBuffer.ExpandedCount * 28 + _gcBuffer.ExpandedCount * 12 + _fullGcBuffer.ExpandedCount * 20; }
        }

        /// <summary>Releases the spare capacity of the three buffers; their items are unchanged.</summary>
        internal void Compact()
        {
            _deltaBuffer.Compact();
            _gcBuffer.Compact();
            _fullGcBuffer.Compact();
        }

        /// <summary>
        /// Bases only move forward; a lower index leaves them unchanged.
        /// </summary>
        internal void Reduce(int analysisIndex, int finalizationBufferIndex, int fullGCBufferIndex)
        {
            if (_deltaBuffer.LinearIndexBase < analysisIndex)
                _deltaBuffer.LinearIndexBase = analysisIndex;

            if (_gcBuffer.LinearIndexBase < finalizationBufferIndex)
                _gcBuffer.LinearIndexBase = finalizationBufferIndex;

            if (_fullGcBuffer.LinearIndexBase < fullGCBufferIndex)
                _fullGcBuffer.LinearIndexBase = fullGCBufferIndex;

        }

        #region Public Properties


        public RealTimeDeltaBuffer DeltaBuffer
        {
            get
            {
                return _deltaBuffer;
            }

        }

        public RealTimeTypeGcBuffer GcBuffer
        {
            get
            {
                return _gcBuffer;
            }

        }



        public RealTimeTypeFullGcBuffer FullGcBuffer
        {
            get
            {
                return _fullGcBuffer;
            }

        }


        #endregion
        #region Private methods

        /// <summary>
        /// Seeds an empty, unreduced GC buffer with a zero item at analysisIndex - 1, so later GC
        /// items have a baseline before them.
        /// </summary>
        internal void EnsureFinalizationExists(int analysisIndex)
        {
            if (_gcBuffer.ExpandedCount == 0 && !_gcBuffer.IsReduced)
            {
                _gcBuffer.ExpandedTotalCount = analysisIndex - 1;
                // Ensure values are available
                _gcBuffer.SetItem(_gcBuffer.ExpandedTotalCount, default(RealTimeTypeGcBufferItem));
            }
        }

        /// <summary>
        /// Same seeding rule for the full-GC buffer.
        /// </summary>
        internal void EnsureFullGcExists(int analysisIndex)
        {
            if (_fullGcBuffer.ExpandedCount == 0 && !_fullGcBuffer.IsReduced)
            {
                _fullGcBuffer.ExpandedTotalCount = analysisIndex - 1;
                // Ensure values are available
                _fullGcBuffer.SetItem(_fullGcBuffer.ExpandedTotalCount, default(RealTimeTypeFullGcBufferItem));
            }
        }

        /// <summary>
        /// Sets the GC base only once the GC buffer has a nonzero total count.
        /// </summary>
        internal void UpdateFinalization(int genItemCount)
        {
            if (_gcBuffer.ExpandedTotalCount != 0)
                _gcBuffer.LinearIndexBase = genItemCount;
        }

        internal void SetInitialLinearIndexBase(int deltaLinearIndexBase)
        {
            _deltaBuffer.LinearIndexBase = deltaLinearIndexBase;
        }


        #endregion
        #region Internal Properties


        internal int DeltaLinearIndex
        {
            get
            {
                return _deltaBuffer.LinearIndexBase;
            }
        }

        internal int FinalizationLinearIndex
        {
            get
            {
                return _gcBuffer.LinearIndexBase;
            }
        }

        #endregion

        /// <summary>
        /// Adds the type's last delta item. Two types whose last items hold 3 and 4 instances add 7
        /// to the pending instance sum.
        /// </summary>
        internal void IncorporateInstantUpdate(RealTimeTypeEntry entry)
        {
            var lastItem = entry.DeltaBuffer.LastItem;
            _newInstances += lastItem.TotalInstancesCount;
            _newTotalBytes += lastItem.TotalBytesCount;
            _newReferences += lastItem.AllocsCount;
            _newTotalRefBytes += lastItem.BytesCount;
        }

        /// <summary>
        /// Type entries store cumulative undisposed and finalized counters in their GC items, so
        /// this sum is also cumulative across all types.
        /// </summary>
        internal void IncorporateGcUpdate(RealTimeTypeEntry entry)
        {
            var lastItem = entry.GcBuffer.LastItem;
            _undisposedInstances += lastItem.UndisposedInstancesCount;
            _finalizedInstances += lastItem.FinalizedInstancesCount;
        }

        /// <summary>
        /// Adds the last full-GC item's live count and bytes, and its DisposedInstancesCount into
        /// the pending collection count.
        /// </summary>
        internal void IncorporateFullGcUpdate(RealTimeTypeEntry entry)
        {
            var lastItem = entry.FullGcBuffer.LastItem;
            _liveInstances += lastItem.LiveInstancesCount;
            _liveBytes += lastItem.LiveBytesCount;
            _collectionCount += lastItem.DisposedInstancesCount;
        }

        /// <summary>
        /// The item takes references, reference bytes, instances and total bytes in that argument
        /// order, at the current total count. The sums are then zeroed so the next round starts
        /// from nothing.
        /// </summary>
        internal void CreateAggregateDeltaBufferItem()
        {
            _deltaBuffer.SetItem(_deltaBuffer.ExpandedTotalCount, new RealTimeDeltaBufferItem(_newReferences,
                _newTotalRefBytes,
                _newInstances,
                _newTotalBytes));

            _newInstances = 0;
            _newTotalBytes = 0L;

            _newReferences = 0;
            _newTotalRefBytes = 0L;
        }

        /// <summary>
        /// Seeds an empty buffer first, writes the pending sums at finalizationIndex, then zeroes
        /// them.
        /// </summary>
        internal void CreateAggregateGcBufferItem(int finalizationIndex)
        {
            EnsureFinalizationExists(finalizationIndex);
            _gcBuffer.SetItem(finalizationIndex, new RealTimeTypeGcBufferItem(_undisposedInstances,
                _finalizedInstances));
            _undisposedInstances = 0;
            _finalizedInstances = 0;
        }



        /// <summary>
        /// Seeds an empty buffer first, writes the pending live sums and collection count at
        /// fullGcIndex, then zeroes them.
        /// </summary>
        internal void CreateAggregateFullGcBufferItem(int fullGcIndex)
        {
            EnsureFullGcExists(fullGcIndex);
            _fullGcBuffer.SetItem(fullGcIndex, new RealTimeTypeFullGcBufferItem(_liveInstances, _liveBytes, _collectionCount));

            _liveInstances = 0;
            _liveBytes = 0L;
            _collectionCount = 0;
        }

    }
}
