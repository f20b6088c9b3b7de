using System;
using System.Collections.Generic;
using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// One value per linear index, from LinearIndexBase up to TotalCount. The values before
    /// LinearIndexBase have been dropped.
    /// </summary>
    public abstract class HistoryBuffer<T>
    {
        private readonly List<T> values;
        private int linearIndexBase;

        internal HistoryBuffer(int reservedBufferSize)
        {
            this.values = new List<T>(reservedBufferSize);
        }

        internal HistoryBuffer(BufferReader data, int count)
        {
            this.values = new List<T>(this.FillBuffer(data, count, 0));
        }

        /// <summary>Reads dataCount values, the first one for linear index index.</summary>
        internal abstract T[] FillBuffer(BufferReader data, int dataCount, int index);

        /// <summary>Writes the values from linear index count up to TotalCount.</summary>
        internal abstract void FillData(BinaryWriter data, int count);

        public int TotalCount => this.linearIndexBase + this.values.Count;

        /// <summary>The number of values held.</summary>
        public int Count => this.values.Count;

        /// <summary>
        /// Setting a higher value drops the values before it; on an empty buffer it sets where the
        /// first value goes.
        /// </summary>
        public int LinearIndexBase
        {
            get { return this.linearIndexBase; }
            set
            {
                if (this.values.Count == 0)
                {
                    this.linearIndexBase = value;
                    return;
                }

                int removeCount = Math.Min(value - this.linearIndexBase, this.values.Count);
                if (removeCount > 0)
                {
                    this.values.RemoveRange(0, removeCount);
                    this.linearIndexBase += removeCount;
                }
            }
        }

        public T this[int linearIndex]
        {
            get
            {
                if (linearIndex < this.linearIndexBase || linearIndex >= this.TotalCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(linearIndex));
                }

                return this.values[linearIndex - this.linearIndexBase];
            }
        }

        /// <summary>Adds a value at TotalCount.</summary>
        internal void Add(T value)
        {
            this.values.Add(value);
        }

        /// <summary>
        /// Writes the values from linear index on (all held values when current is false).
        /// </summary>
        internal void Write(BinaryWriter writer, bool current, int index)
        {
            int start = current ? Math.Min(Math.Max(index, this.linearIndexBase), this.TotalCount) : this.linearIndexBase;
            writer.Write(this.linearIndexBase);
            writer.Write(this.TotalCount);
            writer.Write(start);
            this.FillData(writer, start);
        }

        /// <summary>
        /// Reads what Write wrote. When current is true, the values read replace those from their start
        /// on; otherwise they replace the whole buffer.
        /// </summary>
        internal void Read(BufferReader reader, bool current, int index)
        {
            int newBase = reader.ReadInt32();
            int totalCount = reader.ReadInt32();
            int start = reader.ReadInt32();

            if (!current || this.values.Count == 0)
            {
                this.values.Clear();
                this.linearIndexBase = start;
            }
            else if (start < this.TotalCount)
            {
                int keep = Math.Max(start - this.linearIndexBase, 0);
                this.values.RemoveRange(keep, this.values.Count - keep);
            }

            this.values.AddRange(this.FillBuffer(reader, totalCount - start, start));
            this.LinearIndexBase = newBase;
        }
    }
}
