/*
 * Reads two fixed-layout binary records through BufferReader. ResourceDeltaTotals reads a key pair
 * plus four count/size totals, then grows those totals by adding resource delta items.
 * IndexedCounterRecord reads and writes a one-byte index followed by seven int counters in the
 * same order, so a record written by Write can be read back by its reader constructor.
 */
using System;
using System.IO;
using GaltaVan.IO;

namespace A
{
    /// <summary>
    /// Being a value type, Add changes only the instance it is called on, so totals added to a
    /// copy, such as one taken out of a list or returned by a property, are lost unless the copy is
    /// stored back.
    /// </summary>
    internal struct ResourceDeltaTotals
    {
        private uint key;
        private uint subKey;
        private int firstCount;
        private long firstSize;
        private int secondCount;
        private long secondSize;
        private int thirdCount;
        private long thirdSize;
        private int fourthCount;
        private long fourthSize;

        /// <summary>
        /// Reads 56 bytes in a fixed order: key and subKey at 4 bytes each, then four pairs of an
        /// Int32 count and an Int64 size at 12 bytes each. Every existing total is overwritten, not
        /// added to.
        /// </summary>
        internal void Read(BufferReader reader)
        {
            this.key = reader.ReadUInt32();
            this.subKey = reader.ReadUInt32();
            this.firstCount = reader.ReadInt32();
            this.firstSize = reader.ReadInt64();
            this.secondCount = reader.ReadInt32();
            this.secondSize = reader.ReadInt64();
            this.thirdCount = reader.ReadInt32();
            this.thirdSize = reader.ReadInt64();
            this.fourthCount = reader.ReadInt32();
            this.fourthSize = reader.ReadInt64();
        }

        internal uint Key
        {
            get { return this.key; }
        }

        internal uint SubKey
        {
            get { return this.subKey; }
        }

        /// <summary>
        /// The first pair takes the allocated instances and bytes, the second the allocated
        /// associated ones, the third the total ones and the fourth the total associated ones. Key
        /// and subKey stay unchanged. For example, firstCount 3 plus an AllocedInstancesCount of 2
        /// gives 5.
        /// </summary>
        internal void Add(GaltaVan.Profiler.RealTime.Memory.RealTimeResourceDeltaBufferItem delta)
        {
            this.firstCount += delta.AllocedInstancesCount;
            this.firstSize += delta.AllocedBytesCount;
            this.secondCount += delta.AllocedAssociatedInstancesCount;
            this.secondSize += delta.AllocedAssociatedBytesCount;
            this.thirdCount += delta.TotalInstancesCount;
            this.thirdSize += delta.TotalBytesCount;
            this.fourthCount += delta.TotalAssociatedInstancesCount;
            this.fourthSize += delta.TotalAssociatedBytesCount;
        }

        public int FirstCount
        {
            get { return this.firstCount; }
        }

        public long FirstSize
        {
            get { return this.firstSize; }
        }

        public int SecondCount
        {
            get { return this.secondCount; }
        }

        public long SecondSize
        {
            get { return this.secondSize; }
        }

        public int ThirdCount
        {
            get { return this.thirdCount; }
        }

        public long ThirdSize
        {
            get { return this.thirdSize; }
        }

        public int FourthCount
        {
            get { return this.fourthCount; }
        }

        public long FourthSize
        {
            get { return this.fourthSize; }
        }
    }

    internal class IndexedCounterRecord
    {
        private int index;
        private int value1;
        private int value2;
        private int value3;
        private int value4;
        private int value5;
        private int value6;
        private int value7;

        internal IndexedCounterRecord(BufferReader reader)
        {
            // The index is a signed byte widened to int, so it lies in -128..127 after reading.
            // With the seven Int32 values that follow, the record is 29 bytes.
            this.index = reader.ReadSByte();
            this.value1 = reader.ReadInt32();
            this.value2 = reader.ReadInt32();
            this.value3 = reader.ReadInt32();
            this.value4 = reader.ReadInt32();
            this.value5 = reader.ReadInt32();
            this.value6 = reader.ReadInt32();
            this.value7 = reader.ReadInt32();
        }

        /// <summary>
        /// Gives an empty record with index -1 and all seven values zero.
        /// </summary>
        internal IndexedCounterRecord()
        {
            this.index = -1;
        }

        internal void Write(BinaryWriter writer)
        {
            // The index narrows back to one byte to match the reader. A value outside -128..127
            // keeps only its low 8 bits, so 200 is written as -56.
            writer.Write((sbyte)this.index);
            writer.Write(this.value1);
            writer.Write(this.value2);
            writer.Write(this.value3);
            writer.Write(this.value4);
            writer.Write(this.value5);
            writer.Write(this.value6);
            writer.Write(this.value7);
        }

        public int Index
        {
            get { return this.index; }
            internal set { this.index = value; }
        }

        public int Value1
        {
            get { return this.value1; }
            internal set { this.value1 = value; }
        }

        public int Value2
        {
            get { return this.value2; }
            internal set { this.value2 = value; }
        }

        public int Value3
        {
            get { return this.value3; }
            internal set { this.value3 = value; }
        }

        public int Value4
        {
            get { return this.value4; }
            internal set { this.value4 = value; }
        }

        public int Value5
        {
            get { return this.value5; }
            internal set { this.value5 = value; }
        }

        public int Value6
        {
            get { return this.value6; }
            internal set { this.value6 = value; }
        }

        public int Value7
        {
            get { return this.value7; }
            internal set { this.value7 = value; }
        }
    }
}
