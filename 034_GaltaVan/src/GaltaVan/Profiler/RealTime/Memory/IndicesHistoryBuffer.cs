using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Holds report indices (for example the report of each GC sample) as ints.
    /// </summary>
    public sealed class IndicesHistoryBuffer : HistoryBuffer<int>
    {
        internal IndicesHistoryBuffer(int reservedBufferSize)
            : base(reservedBufferSize)
        {
        }

        /// <summary>
        /// Reads dataCount ints in stored order, four bytes each; the reader must hold at least
        /// that many. A zero count gives an empty array.
        /// </summary>
        internal override int[] FillBuffer(BufferReader data, int dataCount, int index)
        {
            var buffer = new int[dataCount];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = data.ReadInt32();
            }

            return buffer;
        }

        /// <summary>
        /// Writes only the items from position count up to TotalCount. A count equal to TotalCount
        /// writes nothing.
        /// </summary>
        internal override void FillData(BinaryWriter data, int count)
        {
            for (int i = count; i < this.TotalCount; i++)
            {
                data.Write(this[i]);
            }
        }
    }
}
