using System;
using System.Collections.Generic;
using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Holds one item per real-time report, indexed by linear report index. Consecutive reports with
    /// equal items share one compressed item (a run). Reports before LinearIndexBase have been
    /// reduced away; a report after the last added one keeps the last item.
    /// </summary>
    public abstract class CompressedBuffer<T> where T : IEquatable<T>
    {
        private readonly List<T> items = new List<T>();
        // The first linear index of each run, ascending.
        private readonly List<int> reportIndices = new List<int>();
        private readonly int initialLinearIndexBase;
        private int linearIndexBase;
        private int expandedTotalCount;
        private int lastChangeCount;

        protected CompressedBuffer(int linearIndexBase)
        {
            this.initialLinearIndexBase = linearIndexBase;
            this.linearIndexBase = linearIndexBase;
            this.expandedTotalCount = linearIndexBase;
        }

        /// <summary>
        /// True when items are written without their size, so none is passed to ReadItem when reading.
        /// </summary>
        internal abstract bool ItemsWithoutSize { get; }

        /// <summary>Reads one item; itemSize is the stored size, or 0 when ItemsWithoutSize is set.</summary>
        internal abstract T ReadItem(BufferReader reader, int itemSize);

        /// <summary>Writes one item.</summary>
        internal abstract void WriteItem(BinaryWriter writer, T item);

        public int InitialLinearIndexBase => this.initialLinearIndexBase;

        /// <summary>
        /// The first linear index still held. Setting a higher value reduces the buffer: the runs
        /// before it are dropped. A lower value is ignored.
        /// </summary>
        public int LinearIndexBase
        {
            get { return this.linearIndexBase; }
            set
            {
                int newBase = Math.Min(value, this.expandedTotalCount);
                if (newBase <= this.linearIndexBase)
                {
                    return;
                }

                this.linearIndexBase = newBase;
                int runIndex = this.FindRun(newBase);
                if (runIndex < 0)
                {
                    this.items.Clear();
                    this.reportIndices.Clear();
                }
                else
                {
                    this.items.RemoveRange(0, runIndex);
                    this.reportIndices.RemoveRange(0, runIndex);
                    this.reportIndices[0] = newBase;
                }

                this.lastChangeCount = this.expandedTotalCount;
            }
        }

        /// <summary>Releases the spare capacity of the item lists; the items are unchanged.</summary>
        internal void Compact()
        {
            this.items.TrimExcess();
            this.reportIndices.TrimExcess();
        }

        public bool IsReduced => this.linearIndexBase > this.initialLinearIndexBase;

        /// <summary>
        /// The linear index after the last report added. Setting a higher value extends the last
        /// item over the reports up to it; a lower one drops the reports from it on.
        /// </summary>
        public int ExpandedTotalCount
        {
            get { return this.expandedTotalCount; }
            internal set
            {
                if (value < this.expandedTotalCount)
                {
                    this.Truncate(value);
                }
                else
                {
                    this.expandedTotalCount = value;
                }
            }
        }

        /// <summary>The number of reports held.</summary>
        public int ExpandedCount => this.expandedTotalCount - this.linearIndexBase;

        public int CompressedCount => this.items.Count;

        /// <summary>
        /// The ExpandedTotalCount at the last change of a held value (a new run, a replaced last item
        /// or a reduction). Reports that only repeat the last item leave it unchanged.
        /// </summary>
        public int LastChangeCount => this.lastChangeCount;

        public T LastItem => this.items[this.items.Count - 1];

        public T this[int linearIndex]
        {
            get
            {
                int runIndex = this.LinearToItemIndex(linearIndex);
                if (runIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(linearIndex));
                }

                return this.items[runIndex];
            }
        }

        public CompressedItem<T> GetAtCompressedIndex(int compressedIndex)
        {
            int start = this.reportIndices[compressedIndex];
            int end = compressedIndex + 1 < this.reportIndices.Count ? this.reportIndices[compressedIndex + 1] : this.expandedTotalCount;
            return new CompressedItem<T>(this.items[compressedIndex], start, end - start);
        }

        /// <summary>
        /// The run holding linearIndex, or -1 when it is before LinearIndexBase or not yet added.
        /// </summary>
        public int LinearToItemIndex(int linearIndex)
        {
            if (linearIndex >= this.expandedTotalCount)
            {
                return -1;
            }

            return this.FindRun(linearIndex);
        }

        public CompressedIndices GetCompressedIndices(int linearIndex)
        {
            int runIndex = this.LinearToItemIndex(linearIndex);
            int subIndex = runIndex >= 0 ? linearIndex - this.reportIndices[runIndex] : 0;
            return new CompressedIndices(runIndex, linearIndex, subIndex);
        }

        public CompressedIndices GetLastCompressedIndices()
        {
            return this.GetCompressedIndices(this.expandedTotalCount - 1);
        }

        /// <summary>
        /// Stores item at linear index. An index past the last report extends the last item over
        /// the reports between; the last report added may be replaced; earlier ones may not.
        /// </summary>
        internal void SetItem(int index, T item)
        {
            int count = this.items.Count;
            if (count == 0)
            {
                if (index < this.expandedTotalCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                // The first item also stands for the reports between the base and index.
                this.items.Add(item);
                this.reportIndices.Add(this.expandedTotalCount);
                this.expandedTotalCount = index + 1;
                this.lastChangeCount = this.expandedTotalCount;
                return;
            }

            if (index < this.expandedTotalCount - 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (this.items[count - 1].Equals(item))
            {
                this.expandedTotalCount = Math.Max(this.expandedTotalCount, index + 1);
                return;
            }

            if (index == this.expandedTotalCount - 1 && this.reportIndices[count - 1] == index)
            {
                // The last run is this report alone: replace it, or merge into the run before.
                this.items.RemoveAt(count - 1);
                this.reportIndices.RemoveAt(count - 1);
                count--;
                if (count > 0 && this.items[count - 1].Equals(item))
                {
                    this.lastChangeCount = this.expandedTotalCount;
                    return;
                }
            }

            this.items.Add(item);
            this.reportIndices.Add(index);
            this.expandedTotalCount = index + 1;
            this.lastChangeCount = this.expandedTotalCount;
        }

        /// <summary>
        /// Writes the reports from linear index on (all held reports when current is false).
        /// </summary>
        internal void Write(BinaryWriter writer, bool current, int index)
        {
            int start = current ? Math.Max(index, this.linearIndexBase) : this.linearIndexBase;
            int firstRun = start < this.expandedTotalCount ? this.FindRun(start) : this.items.Count;

            writer.Write(this.linearIndexBase);
            writer.Write(this.expandedTotalCount);
            writer.Write(start);
            writer.Write(this.items.Count - firstRun);
            for (int i = firstRun; i < this.items.Count; i++)
            {
                writer.Write(Math.Max(this.reportIndices[i], start));
                if (this.ItemsWithoutSize)
                {
                    this.WriteItem(writer, this.items[i]);
                }
                else
                {
                    // The size goes before the item, so a reader can pass it on.
                    var itemStream = new MemoryStream();
                    using (var itemWriter = new BinaryWriter(itemStream))
                    {
                        this.WriteItem(itemWriter, this.items[i]);
                    }

                    byte[] itemBytes = itemStream.ToArray();
                    writer.Write(itemBytes.Length);
                    writer.Write(itemBytes);
                }
            }
        }

        /// <summary>
        /// Reads what Write wrote. When current is true, the reports read replace those from their start
        /// on; otherwise they replace the whole buffer.
        /// </summary>
        internal void Read(BufferReader reader, bool current, int index)
        {
            int newBase = reader.ReadInt32();
            int totalCount = reader.ReadInt32();
            int start = reader.ReadInt32();
            int runCount = reader.ReadInt32();

            if (!current)
            {
                this.items.Clear();
                this.reportIndices.Clear();
                this.linearIndexBase = newBase;
                this.expandedTotalCount = newBase;
            }
            else
            {
                this.Truncate(start);
            }

            for (int i = 0; i < runCount; i++)
            {
                int reportIndex = reader.ReadInt32();
                T item = this.ItemsWithoutSize ? this.ReadItem(reader, 0) : this.ReadItem(reader, reader.ReadInt32());
                this.SetItem(reportIndex, item);
            }

            this.expandedTotalCount = Math.Max(this.expandedTotalCount, totalCount);
            if (current && newBase > this.linearIndexBase)
            {
                this.LinearIndexBase = newBase;
            }

            this.lastChangeCount = this.expandedTotalCount;
        }

        // Drops the reports from linear index on.
        private void Truncate(int linearIndex)
        {
            if (linearIndex >= this.expandedTotalCount)
            {
                return;
            }

            int runIndex = this.FindRun(Math.Max(linearIndex, this.linearIndexBase));
            if (runIndex >= 0)
            {
                int removeFrom = this.reportIndices[runIndex] < linearIndex ? runIndex + 1 : runIndex;
                this.items.RemoveRange(removeFrom, this.items.Count - removeFrom);
                this.reportIndices.RemoveRange(removeFrom, this.reportIndices.Count - removeFrom);
            }

            this.expandedTotalCount = Math.Max(linearIndex, this.linearIndexBase);
        }

        // The run whose reports include linearIndex (no upper bound check), or -1.
        private int FindRun(int linearIndex)
        {
            if (linearIndex < this.linearIndexBase || this.reportIndices.Count == 0)
            {
                return -1;
            }

            int pos = this.reportIndices.BinarySearch(linearIndex);
            return pos >= 0 ? pos : ~pos - 1;
        }
    }
}
