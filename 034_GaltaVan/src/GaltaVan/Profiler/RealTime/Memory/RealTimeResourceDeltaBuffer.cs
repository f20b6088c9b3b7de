using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The allocation deltas and totals of an unmanaged resource, one item per real-time report.
    /// </summary>
    public class RealTimeResourceDeltaBuffer : CompressedBuffer<RealTimeResourceDeltaBufferItem>
    {
        // The bytes WriteItem stores for one item.
        private const int ItemSize = 48;

        internal RealTimeResourceDeltaBuffer(int linearIndexBase)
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
        internal override RealTimeResourceDeltaBufferItem ReadItem(BufferReader reader, int itemSize)
        {
            var item = new RealTimeResourceDeltaBufferItem(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32(), reader.ReadInt64());
            if (itemSize > ItemSize)
            {
                reader.SkipBytes(itemSize - ItemSize);
            }

            return item;
        }

        internal override void WriteItem(BinaryWriter writer, RealTimeResourceDeltaBufferItem item)
        {
            writer.Write(item.AllocedInstancesCount);
            writer.Write(item.AllocedBytesCount);
            writer.Write(item.AllocedAssociatedInstancesCount);
            writer.Write(item.AllocedAssociatedBytesCount);
            writer.Write(item.TotalInstancesCount);
            writer.Write(item.TotalBytesCount);
            writer.Write(item.TotalAssociatedInstancesCount);
            writer.Write(item.TotalAssociatedBytesCount);
        }
    }
}
