/*
 * Keeps per-type instance statistics in three buffers: instance-count deltas, per-GC counters and
 * full-GC heap values. Raw frames come in through AddFrom, which adds to the running collection
 * and created counters and appends a delta. The GC add methods record those running counters, or
 * the full-GC values, in the other two buffers. Each GC buffer gets a one-time setup through
 * ExtendGcBuffer or ExtendFullGcBuffer when it first takes an item. CompressEntries writes the
 * buffers, and ExpandEntries reads them back, skipping an older full-GC layout for versions below
 * 1024.
 */
using System;
using System.IO;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Entry in the type set.
    /// </summary>
    public sealed class RealTimeTypeEntry : RealTimeInstanceSetEntry
    {
        /// <summary>
        /// Per-item byte weights used by CompressedSize and ExpandedSize, for the delta, GC and
        /// full-GC buffers in that order.
        /// </summary>
        private const int deltaSize = 28;
        private const int gcSize = 12;
        private const int fullGcSize = 20;

        private readonly ManagedType type;
        private readonly string namespaceName;
        private readonly bool isDisposable;
        private RealTimeDeltaBuffer deltaBuffer;
        private RealTimeTypeGcBuffer gcBuffer;
        private RealTimeTypeFullGcBuffer fullGcBuffer;
        /// <summary>
        /// Running sums of CollectionCounter and CreatedCounter over every frame passed to AddFrom.
        /// Each GC entry stores their current totals.
        /// </summary>
        private int collectionCounter;
        private int createdCounter;

        /// <summary>
        /// Passes initialBufferSize - 1 to the delta buffer and then adds an all-zero delta, so
        /// deltas begin with a zero baseline item. The two GC buffers start empty until their
        /// first-use setup.
        /// </summary>
        internal RealTimeTypeEntry(ManagedType type, int initialBufferSize, BufferDataProvider dataProvider) : 
            base(dataProvider)
        {
            this.type = type;
            this.deltaBuffer = new RealTimeDeltaBuffer(initialBufferSize - 1);
            this.deltaBuffer.Add(0, 0, 0, 0);
            this.gcBuffer = new RealTimeTypeGcBuffer(0);
            this.fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
            this.namespaceName = type.Namespace;
            this.isDisposable = type.IsDisposable;

        }

        /// <summary>
        /// Unlike the other constructor, this one adds no baseline delta, so all three buffers
        /// start empty.
        /// </summary>
        internal RealTimeTypeEntry(BufferDataProvider dataProvider, ManagedType type)
            : base(dataProvider)
        {
            this.type = type;
            this.namespaceName = this.type.Namespace;
            this.isDisposable = this.type.IsDisposable;
            this.deltaBuffer = new RealTimeDeltaBuffer(0);
            this.gcBuffer = new RealTimeTypeGcBuffer(0);
            this.fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
        }

        /// <summary>
        /// Reads the older full-GC layout: two ints and a byte, then a count and that many
        /// CompressedTypeEntry records. These are parsed to move the reader past them, and nothing
        /// read here changes the entry's state.
        /// </summary>
        private void ReadCompressedFullGcEntries(IDataReader reader, int version)
        {
            
            reader.ReadInt();
            reader.ReadInt();
            reader.ReadByte();
            var itemCount = reader.ReadInt();
            CompressedTypeEntry[] items = new CompressedTypeEntry[itemCount];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new CompressedTypeEntry(reader, version);
            }
        }

        /// <summary>
        /// Returns true once any buffer's expanded total exceeds the given total by at least its
        /// last item's ReportCount. For example, an expanded total of 10, a given total of 7 and a
        /// ReportCount of 3 give a diff of 3, which is 3 or more, so true. With a ReportCount of 4
        /// the next buffer is checked instead. Buffers with no expanded items, or with a diff of
        /// zero or less, are passed over.
        /// </summary>
        internal override bool IsStable(int totalDeltaCount, int totalGcCount, int fullGcItemCount)
        {
            var deltaDiff = this.deltaBuffer.ExpandedTotalCount - totalDeltaCount;
            if (deltaDiff > 0)
            {
                if (this.deltaBuffer.ExpandedCount > 0)
                {
                    if (deltaDiff >= this.deltaBuffer.LastItem.ReportCount)
                    {
                        return true;
                    }
                }
            }

            var gcDiff = this.gcBuffer.ExpandedTotalCount - totalGcCount;
            if (gcDiff > 0)
            {
                if (this.gcBuffer.ExpandedCount > 0)
                {
                    if (gcDiff >= this.gcBuffer.LastItem.ReportCount)
                    {
                        return true;
                    }
                }
            }

            var fullGcDiff = this.fullGcBuffer.ExpandedTotalCount - fullGcItemCount;
            if (fullGcDiff > 0)
            {
                if (this.fullGcBuffer.ExpandedCount > 0)
                {
                    if (fullGcDiff >= this.fullGcBuffer.LastItem.ReportCount)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the delta, GC and full-GC buffers in the order ExpandEntries reads them for
        /// version 1024 and later. A null frame gives a false flag and a start index of 0 for every
        /// buffer.
        /// </summary>
        internal void CompressEntries(BinaryWriter writer, RawDataFrame expandEntriesFrom)
        {

            this.deltaBuffer.WriteCompressed(writer, expandEntriesFrom != null, GetDeltaInitialLinearIndex(expandEntriesFrom));
            this.gcBuffer.WriteCompressed(writer, expandEntriesFrom != null, GetGcInitialLinearIndex(expandEntriesFrom));
            this.fullGcBuffer.WriteCompressed(writer, expandEntriesFrom != null, GetFullGcInitialLinearIndex(expandEntriesFrom));
        }

        /// <summary>
        /// Start index is the frame's DeltaCount, lowered by one when it equals
        /// InitialLinearIndexBase + 1. For example, a base of 9 with DeltaCount 10 gives 9, while
        /// DeltaCount 12 stays 12. A null frame gives 0.
        /// </summary>
        private int GetDeltaInitialLinearIndex(RawDataFrame entity)
        {
            if (entity != null)
            {
                int deltaCount = entity.DeltaCount;
                if (deltaCount == this.deltaBuffer.InitialLinearIndexBase + 1)
                {
                    deltaCount--;
                }
                return deltaCount;
            }
            return 0;
        }

        /// <summary>
        /// Same rule as the delta start index, applied to GcCount and the GC buffer's
        /// InitialLinearIndexBase.
        /// </summary>
        private int GetGcInitialLinearIndex(RawDataFrame entity)
        {
            if (entity != null)
            {
                int gcCount = entity.GcCount;
                if (gcCount == gcBuffer.InitialLinearIndexBase + 1)
                {
                    gcCount--;
                }
                return gcCount;
            }
            return 0;
        }

        /// <summary>
        /// Same rule again, using FullGcCount and the full-GC buffer's base.
        /// </summary>
        private int GetFullGcInitialLinearIndex(RawDataFrame entity)
        {
            if (entity != null)
            {
                int gcCount = entity.FullGcCount;
                if (gcCount == fullGcBuffer.InitialLinearIndexBase + 1)
                {
                    gcCount--;
                }
                return gcCount;
            }
            return 0;
        }

        /// <summary>
        /// Deltas are always read first. Below version 1024, the older full-GC layout plus one
        /// trailing byte follow, and the two GC buffers stay as they were. Otherwise the GC and
        /// full-GC buffers are read in the order CompressEntries writes them.
        /// </summary>
        internal void ExpandEntries(IDataReader dataReader, bool isReset, int version)
        {
            this.deltaBuffer.ReadCompressed(dataReader, isReset, version);

            if (version < 1024)
            {
                this.ReadCompressedFullGcEntries(dataReader, version);
                dataReader.ReadByte();
            }
            else
            {
                this.gcBuffer.ReadCompressed(dataReader, isReset, version);
                this.fullGcBuffer.ReadCompressed(dataReader, isReset, version);
            }
            
        }

        /// <summary>
        /// The delta total is always taken from the frame. The GC and full-GC totals are set only
        /// when those buffers hold compressed items, so empty buffers keep their current totals.
        /// </summary>
        internal void ExpandRestoreDataFrame(RawDataFrame frame)
        {
            this.deltaBuffer.ExpandedTotalCount = frame.DeltaCount;

            if (gcBuffer.CompressedCount > 0)
            {
                this.gcBuffer.ExpandedTotalCount = frame.GcCount;
            }

            if (this.fullGcBuffer.CompressedCount > 0)
            {
                this.fullGcBuffer.ExpandedTotalCount = frame.FullGcCount;
            }
        }

        /// <summary>
        /// The type that this entry represents.
        /// </summary>
        public ManagedType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// The namespace of this type.
        /// </summary>
        public string NamespaceName
        {
            get { return this.namespaceName; }
        }

        internal override int CompressedSize
        {
            get
            {
                // For example, 3 compressed deltas, 2 GC items and 1 full-GC item give 3*28 + 2*12
                // + 1*20 = 128.
                return this.deltaBuffer.CompressedCount * deltaSize +
                       this.gcBuffer.CompressedCount * gcSize +
                       this.fullGcBuffer.CompressedCount * fullGcSize;
            }
        }

        internal override int ExpandedSize
        {
            get
            {
                // Uses the same weights on ExpandedCapacity, so reserved but unfilled slots are
                // counted too.
                return this.deltaBuffer.ExpandedCapacity * deltaSize +
                       this.gcBuffer.ExpandedCapacity * gcSize +
                       this.fullGcBuffer.ExpandedCapacity * fullGcSize;
            }
        }

        /// <summary>
        /// Raises each LinearIndexBase to at least its minimum, never lowering it, and then
        /// compresses all three buffers.
        /// </summary>
        internal override void ExtendBuffers(int minDeltaCount, int minGcCount, int minFullGcCount)
        {
            if (deltaBuffer.LinearIndexBase < minDeltaCount)
                deltaBuffer.LinearIndexBase = minDeltaCount;

            if (gcBuffer.LinearIndexBase < minGcCount)
                gcBuffer.LinearIndexBase = minGcCount;

            if (fullGcBuffer.LinearIndexBase < minFullGcCount)
                fullGcBuffer.LinearIndexBase = minFullGcCount;

            deltaBuffer.Compress();
            gcBuffer.Compress();
            fullGcBuffer.Compress();
        }

        /// <summary>
        /// The instance count delta buffer.
        /// </summary>
        public RealTimeDeltaBuffer DeltaBuffer
        {
            get { return this.deltaBuffer; }
        }

        /// <summary>
        /// The GC entry buffer.
        /// </summary>
        public RealTimeTypeGcBuffer GcBuffer
        {
            get { return this.gcBuffer; }
        }

        /// <summary>
        /// The full GC entry buffer.
        /// </summary>
        public RealTimeTypeFullGcBuffer FullGcBuffer
        {
            get { return this.fullGcBuffer; }
        }

        /// <summary>
        /// Indicates that this type is an IDisposable. This is a cached value.
        /// </summary>
        public bool IsDisposable
        {
            get { return this.isDisposable; }
        }

        /// <summary>
        /// Acts only on first use, when there are no expanded items and the buffer has not been
        /// reduced. It extends by newCount - 1 and adds a zero entry. For example, newCount 5 calls
        /// Extend(4) and then Add(0, 0). Later calls do nothing.
        /// </summary>
        internal void ExtendGcBuffer(int newCount)
        {
            if (this.gcBuffer.ExpandedCount == 0 && !this.gcBuffer.IsReduced)
            {
                this.gcBuffer.Extend(newCount - 1);
                this.gcBuffer.Add(0, 0);
            }
        }

        /// <summary>
        /// Full-GC version of the same first-use setup, adding a three-field zero entry.
        /// </summary>
        internal void ExtendFullGcBuffer(int newTotalCount)
        {
            if (this.fullGcBuffer.ExpandedCount == 0 && !this.fullGcBuffer.IsReduced)
            {
                this.fullGcBuffer.Extend(newTotalCount - 1);
                this.fullGcBuffer.Add(0, 0, 0);
            }
        }

        /// <summary>
        /// Stores the running counters from AddFrom rather than values from the frame, after the
        /// first-use setup.
        /// </summary>
        internal void AddGcEntryFrom(ref RawTypeFrame entity, int totalGcCount)
        {
            this.ExtendGcBuffer(totalGcCount);
            this.gcBuffer.Add(collectionCounter, createdCounter);
        }

        /// <summary>
        /// Stores the frame's FullGcNumber, NonGcHeapBytes and TotalHeapBytes after the first-use
        /// setup.
        /// </summary>
        internal void AddFullGcEntryFrom(ref RawTypeFrame entity, int totalGcCount)
        {
            this.ExtendFullGcBuffer(totalGcCount);
            this.fullGcBuffer.Add(entity.FullGcNumber, entity.NonGcHeapBytes, entity.TotalHeapBytes);
        }

        /// <summary>
        /// Adds an all-zero full-GC entry and passes back the result of the buffer's Add.
        /// </summary>
        internal override bool AddFullGc(int totalGcCount)
        {

            this.ExtendFullGcBuffer(totalGcCount);
            return this.fullGcBuffer.Add(0, 0, 0);
        }

        /// <summary>
        /// Adds the current running counters and passes back the result of the buffer's Add.
        /// </summary>
        internal override bool AddGc(int totalGcCount)
        {
            this.ExtendGcBuffer(totalGcCount);
            return this.gcBuffer.Add(this.collectionCounter, this.createdCounter);
        }

        /// <summary>
        /// Sets the GC buffer's LinearIndexBase to the given value only when its expanded total is
        /// nonzero.
        /// </summary>
        internal void SetInitialLinearGcIndex(int version)
        {
            if (this.gcBuffer.ExpandedTotalCount != 0)
            {
                this.gcBuffer.LinearIndexBase = version;
            }
        }

        internal void AddFrom<TRawFrame>(ref TRawFrame entity) where TRawFrame : IRawDataCounterFrame
        {
            // The counters are summed before the delta is added, so later GC entries include this
            // frame's counts.
            this.collectionCounter += entity.CollectionCounter;
            this.createdCounter += entity.CreatedCounter;

            int liveCount = entity.LiveInstanceCount;
            long liveSize = entity.LiveBytesCount;
            
            this.deltaBuffer.Add(entity.DeltaCount, entity.FilterDeltaCount, liveCount, liveSize);
        }

        /// <summary>
        /// Appends a delta whose first two arguments are the last item's TotalInstancesCount and
        /// TotalBytesCount and whose last two are zero.
        /// </summary>
        internal override void ClearDelta()
        {
            var lastDelta = this.deltaBuffer.LastItem;
            this.deltaBuffer.Add(lastDelta.TotalInstancesCount, lastDelta.TotalBytesCount, 0, 0);
        }

        internal override void SetInitialDeltaLinearIndex(int initialDeltaLinearIndex)
        {
            this.deltaBuffer.LinearIndexBase = initialDeltaLinearIndex;
        }

        internal int LiveCount
        {
            // Taken from the latest full-GC item, or 0 when that buffer holds no items. LiveSize
            // below follows the same rule.
            get { return this.fullGcBuffer.Count > 0 ? this.fullGcBuffer.LastItem.LiveInstancesCount : 0; }
        }

        internal long LiveSize
        {
            get { return this.fullGcBuffer.Count > 0 ? this.fullGcBuffer.LastItem.LiveBytesCount : 0; }
        }

        /// <summary>
        /// Compresses only the delta and GC buffers. The full-GC buffer is left as it is.
        /// </summary>
        internal override void Clear()
        {
            deltaBuffer.Compress();
            gcBuffer.Compress();
        }

        /// <summary>
        /// The delta buffer's current LinearIndexBase, as set by SetInitialDeltaLinearIndex or
        /// raised by ExtendBuffers.
        /// </summary>
        internal int DeltaIndexToLinearIndex
        {
            get { return this.deltaBuffer.LinearIndexBase; }
        }

        internal int GcIndexToLinearIndex
        {
            get { return this.gcBuffer.LinearIndexBase; }
        }

        /// <summary>
        /// One record of the older full-GC layout. InstanceId is read as a long from version 656
        /// and as an int before that. BaseClassCount is read from version 849 and is 0 before that.
        /// </summary>
        private struct CompressedTypeEntry
        {
            internal readonly int LoadOrder;
            internal readonly long InstanceId;
            internal readonly int DeltaCount;
            internal readonly int TargetDeltaCount;
            internal readonly int BaseClassCount;
            internal readonly int ReportCounter;

            internal CompressedTypeEntry(IDataReader reader, int version)
            {
                this.LoadOrder = reader.ReadInt();

                if (version >= 656)
                {
                    this.InstanceId = reader.ReadUnsignedLong();
                }
                else
                {
                    this.InstanceId = reader.ReadInt();
                }

                this.DeltaCount = reader.ReadInt();
                this.TargetDeltaCount = reader.ReadInt();
                if (version >= 849)
                {
                    this.BaseClassCount = reader.ReadInt();
                }
                else
                {
                    this.BaseClassCount = 0;
                }

                this.ReportCounter = reader.ReadInt();
            }
        }
    }
}
