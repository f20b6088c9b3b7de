/*
 * Keeps one managed type's real-time memory history in three buffers: per-step allocation deltas,
 * GC items holding undisposed and finalized counts, and full-GC items holding live instances,
 * bytes and a collection count. Instant updates add to two running counters and write a delta item
 * at the delta buffer's current total count. GC and full-GC items are written at indices supplied
 * by the caller, after an empty buffer is seeded with a zero item. CheckReduce, Reduce and Compact
 * let the owner trim history. SerializeLastItem writes the buffers in the order delta, GC,
 * full-GC, and SerializeData reads them back in that same order.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using System;
using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public sealed partial class RealTimeTypeEntry : RealTimeInstanceSetEntry
    {
        private readonly ManagedType _type;
        private readonly string _namespaceName;
        private readonly bool _isDisposable;
        private readonly RealTimeDeltaBuffer _deltaBuffer;
        private readonly RealTimeTypeGcBuffer _gcBuffer;
        private readonly RealTimeTypeFullGcBuffer _fullGcBuffer;
        /// <summary>
        /// Running totals that grow with each instant update; AddGcItem and SetFinalization copy
        /// their current values into GC items.
        /// </summary>
        private int _undisposedInstances;
        private int _finalizedInstances;

        /// <summary>
        /// Seeds the delta buffer with a zero item one step before analysisIndex; with
        /// analysisIndex 5 the base is 4 and the zero item sits at position 4, giving a baseline
        /// before the first real delta.
        /// </summary>
        internal RealTimeTypeEntry(ManagedType type, int analysisIndex, IRealTimeDataHandler handler)
            : base(handler)
        {
            _type = type;
            _deltaBuffer = new RealTimeDeltaBuffer(analysisIndex - 1);
            // Make sure delta buffer is never empty. Just to make it eaiser to calculate derived values.
            _deltaBuffer.SetItem(analysisIndex - 1, default(RealTimeDeltaBufferItem));

            _gcBuffer = new RealTimeTypeGcBuffer(0);
            _fullGcBuffer = new RealTimeTypeFullGcBuffer(0);

            _namespaceName = type.Namespace;
            _isDisposable = type.IsDisposable;
        }

        /// <summary>
        /// Starts all three buffers at base 0 with no seeded item, unlike the other constructor.
        /// </summary>
        internal RealTimeTypeEntry(IRealTimeDataHandler handler, ManagedType type)
            : base(handler)
        {
            _type = type;
            _namespaceName = _type.Namespace;
            _isDisposable = _type.IsDisposable;
            _deltaBuffer = new RealTimeDeltaBuffer(0);
            _gcBuffer = new RealTimeTypeGcBuffer(0);
            _fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
        }

        #region Internal methods

        /// <summary>
        /// Checks the buffers in the order delta, GC, full-GC and stops at the first match. Excess
        /// is the expanded total count minus the count to keep; it counts only if positive, the
        /// buffer has expanded items, and the excess reaches ReportCount of the last compressed
        /// item. Example: total 120, keep 100, excess 20, last ReportCount 15, so it returns true.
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
        /// Writes each buffer with a true flag and an index taken from the summary's counts, or
        /// with false and 0 when no summary is given. The order must match the reads in
        /// SerializeData.
        /// </summary>
        internal void SerializeLastItem(BinaryWriter writer, AnalysisSummaryEntry summaryEntry)
        {
            if (summaryEntry != null)
            {
                int deltaIndex = GetDeltaIndex(summaryEntry);
                int gcIndex = GetGcIndex(summaryEntry);
                int fullGcIndex = GetFullGcIndex(summaryEntry);

                _deltaBuffer.Write(writer, true, deltaIndex);
                _gcBuffer.Write(writer, true, gcIndex);

                _fullGcBuffer.Write(writer, true, fullGcIndex);
            }
            else
            {
                _deltaBuffer.Write(writer, false, 0);
                _gcBuffer.Write(writer, false, 0);

                _fullGcBuffer.Write(writer, false, 0);
            }
        }

        /// <summary>
        /// Starts from the summary's ItemCount and steps back by one when it lies just past
        /// InitialLinearIndexBase, so the item at the base is written. Example: base 9 and
        /// ItemCount 10 give 9.
        /// </summary>
        private int GetDeltaIndex(AnalysisSummaryEntry summaryEntry)
        {
            if (summaryEntry == null)
                return 0;
            int deltaIndex = summaryEntry.ItemCount;
            if (deltaIndex == _deltaBuffer.InitialLinearIndexBase + 1)
                deltaIndex--; // Include last item if not included in _deltaBuffer
            return deltaIndex;
        }

        /// <summary>
        /// Same rule as GetDeltaIndex, using FinalizationBufferItemCount against the GC buffer's
        /// initial base.
        /// </summary>
        private int GetGcIndex(AnalysisSummaryEntry summaryEntry)
        {
            if (summaryEntry == null)
                return 0;
            int gcIndex = summaryEntry.FinalizationBufferItemCount;
            if (gcIndex == _gcBuffer.InitialLinearIndexBase + 1)
                gcIndex--; // Include last item if not included in _gcBuffer
            return gcIndex;
        }

        /// <summary>
        /// Same rule, using FullGcItemCount against the full-GC buffer's initial base.
        /// </summary>
        private int GetFullGcIndex(AnalysisSummaryEntry summaryEntry)
        {
            if (summaryEntry == null)
                return 0;
            int fullGcIndex = summaryEntry.FullGcItemCount;
            if (fullGcIndex == _fullGcBuffer.InitialLinearIndexBase + 1)
                fullGcIndex--; // Include last item if not included in _fullGcBuffer
            return fullGcIndex;
        }

        /// <summary>
        /// All three reads share the same flag and index, in the order that SerializeLastItem
        /// writes them.
        /// </summary>
        internal void SerializeData(BufferReader reader, bool current, int index)
        {
            _deltaBuffer.Read(reader, current, index);

            _gcBuffer.Read(reader, current, index);
            _fullGcBuffer.Read(reader, current, index);
        }

        /// <summary>
        /// The delta total count is always set. GC and full-GC totals are set only when those
        /// buffers already hold compressed items, so an empty one keeps its current count.
        /// </summary>
        internal void UpdateItemCounts(AnalysisSummaryEntry item)
        {
            _deltaBuffer.ExpandedTotalCount = item.ItemCount;

            if (_gcBuffer.CompressedCount > 0)
                _gcBuffer.ExpandedTotalCount = item.FinalizationBufferItemCount;
            if (_fullGcBuffer.CompressedCount > 0)
                _fullGcBuffer.ExpandedTotalCount = item.FullGcItemCount;
        }

        #endregion

        #region Public Properties


        public ManagedType Type
        {
            get
            {
                return _type;
            }

        }



        public string NamespaceName
        {
            get
            {
                return _namespaceName;
            }
        }

        internal int CompressedSize
        {
            // Weights each buffer's compressed count by its own fixed factor; 2 delta, 1 GC and 0
            // full-GC items give 2*28 + 12 = 68.
            get { return _deltaBuffer.CompressedCount * 28 + _gcBuffer.CompressedCount * 12 + _fullGcBuffer.CompressedCount * 20; }
        }

        internal int ExpandedSize
        {
            // Same weights, applied to expanded counts.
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
        /// Each base only moves forward: a base of 30 stays 30 when 25 is passed, and becomes 40
        /// when 40 is passed.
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


        #endregion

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

        public bool IsDisposable
        {
            get
            {
                return _isDisposable;
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Acts only on a GC buffer with no expanded items that has not been reduced. The total
        /// count becomes analysisIndex - 1 and a zero item is placed there, so index 7 gets a zero
        /// item at 6 before the caller writes at 7.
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
        /// Stores a snapshot of the cumulative undisposed and finalized counters at
        /// finalizationIndex.
        /// </summary>
        internal void AddGcItem(ref GcDataEntry item, int finalizationIndex)
        {
            EnsureFinalizationExists(finalizationIndex);
            _gcBuffer.SetItem(finalizationIndex, new RealTimeTypeGcBufferItem(_undisposedInstances, _finalizedInstances));
        }

        /// <summary>
        /// Copies the entry's live instance count, live bytes and collection count into the full-GC
        /// buffer at fullGcIndex.
        /// </summary>
        internal void AddFullGcItem(ref GcDataEntry item, int fullGcIndex)
        {
            EnsureFullGcExists(fullGcIndex);

            _fullGcBuffer.SetItem(fullGcIndex, new RealTimeTypeFullGcBufferItem(item.LiveInstanceCount, item.LiveBytes, item.CollectionCount));
        }

        /// <summary>
        /// Writes a zero item at fullGcIndex, then reports whether the buffer's LastChangeCount
        /// equals its ExpandedTotalCount.
        /// </summary>
        internal bool SetLatestFullGC(int fullGcIndex)
        {
            EnsureFullGcExists(fullGcIndex);
            _fullGcBuffer.SetItem(fullGcIndex, default(RealTimeTypeFullGcBufferItem));
            bool retVal = _fullGcBuffer.LastChangeCount == _fullGcBuffer.ExpandedTotalCount;
            
            return retVal;
        }

        /// <summary>
        /// Stores the same snapshot as AddGcItem, then returns the same LastChangeCount comparison
        /// for the GC buffer.
        /// </summary>
        internal bool SetFinalization(int finalizationIndex)
        {
            EnsureFinalizationExists(finalizationIndex);
            _gcBuffer.SetItem(finalizationIndex, new RealTimeTypeGcBufferItem(_undisposedInstances, _finalizedInstances));
            bool retVal = _gcBuffer.LastChangeCount == _gcBuffer.ExpandedTotalCount;

            return retVal;
        }

        /// <summary>
        /// Moves the GC base only when the GC total count is nonzero; unlike Reduce, it can move
        /// the base backward.
        /// </summary>
        internal void UpdateFinalization(int genItemCount)
        {
            if (_gcBuffer.ExpandedTotalCount != 0)
                _gcBuffer.LinearIndexBase = genItemCount;
        }

        /// <summary>
        /// Taking the entry by ref through a generic constraint avoids boxing when TEntry is a
        /// struct. The delta item is written at the delta buffer's current ExpandedTotalCount.
        /// </summary>
        internal void IncorporateInstantUpdate<TEntry>(ref TEntry item) where TEntry : IInstanceUpdateEntry
        {
            _undisposedInstances += item.UndisposedCount;
            _finalizedInstances += item.FinalizedCount;
            int referenceCount = item.ReferenceCount;
            long referenceBytes = item.ReferenceBytes;
            _deltaBuffer.SetItem(_deltaBuffer.ExpandedTotalCount, new RealTimeDeltaBufferItem(referenceCount, referenceBytes, item.InstanceCount, item.TotalBytes));
        }

        /// <summary>
        /// Writes an item with zero references that carries the last item's instance and byte
        /// totals forward to the current total count.
        /// </summary>
        internal void AddCurrentAggregations()
        {
            var lastItem = _deltaBuffer.LastItem;
            _deltaBuffer.SetItem(_deltaBuffer.ExpandedTotalCount, new RealTimeDeltaBufferItem(0, 0L, lastItem.TotalInstancesCount, lastItem.TotalBytesCount));
        }

        /// <summary>
        /// Sets the delta base directly, without the forward-only check used in Reduce.
        /// </summary>
        internal void SetInitialLinearIndexBase(int deltaLinearIndexBase)
        {
            _deltaBuffer.LinearIndexBase = deltaLinearIndexBase;
        }

        /// <summary>
        /// Returns 0 while the full-GC buffer has no compressed items, otherwise the live count of
        /// its last item.
        /// </summary>
        internal int LiveInstances
        {
            get
            {
                if (_fullGcBuffer.CompressedCount <= 0)
                    return 0;

                var lastItem = _fullGcBuffer.LastItem;
                return lastItem.LiveInstancesCount;
            }
        }

        /// <summary>
        /// Same rule as LiveInstances, for live bytes.
        /// </summary>
        internal long LiveBytes
        {
            get
            {
                if (_fullGcBuffer.CompressedCount <= 0)
                    return 0;

                var lastItem = _fullGcBuffer.LastItem;
                return lastItem.LiveBytesCount;
            }
        }

        #endregion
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


    }
}
