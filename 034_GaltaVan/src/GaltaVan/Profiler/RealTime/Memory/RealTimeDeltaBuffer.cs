using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The allocation deltas and totals of a type (or of all types), one item per real-time report.
    /// </summary>
    public class RealTimeDeltaBuffer : CompressedBuffer<RealTimeDeltaBufferItem>
    {
        // The bytes WriteItem stores for one item.
        private const int ItemSize = 24;

        internal RealTimeDeltaBuffer(int linearIndexBase)
            : base(linearIndexBase)
        {
        }

        internal override bool ItemsWithoutSize
        {
            get { return false; }
        }

        /// <summary>
        /// Reads what WriteItem stored; bytes of a larger stored item are skipped.
        /// </summary>
        internal override RealTimeDeltaBufferItem ReadItem(BufferReader reader, int itemSize)
        {
            var item = new RealTimeDeltaBufferItem(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32(), reader.ReadInt64());
            if (itemSize > ItemSize)
            {
                reader.SkipBytes(itemSize - ItemSize);
            }

            return item;
        }

        internal override void WriteItem(BinaryWriter writer, RealTimeDeltaBufferItem item)
        {
            writer.Write(item.AllocsCount);
            writer.Write(item.BytesCount);
            writer.Write(item.TotalInstancesCount);
            writer.Write(item.TotalBytesCount);
        }
    }
}
