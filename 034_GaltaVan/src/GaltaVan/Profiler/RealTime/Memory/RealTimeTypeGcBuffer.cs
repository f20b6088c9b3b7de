using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The undisposed and finalized instance counts of a type after each garbage collection.
    /// </summary>
    public class RealTimeTypeGcBuffer : CompressedBuffer<RealTimeTypeGcBufferItem>
    {
        // The bytes WriteItem stores for one item.
        private const int ItemSize = 8;

        internal RealTimeTypeGcBuffer(int linearIndexBase)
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
        internal override RealTimeTypeGcBufferItem ReadItem(BufferReader reader, int itemSize)
        {
            var item = new RealTimeTypeGcBufferItem(reader.ReadInt32(), reader.ReadInt32());
            if (itemSize > ItemSize)
            {
                reader.SkipBytes(itemSize - ItemSize);
            }

            return item;
        }

        internal override void WriteItem(BinaryWriter writer, RealTimeTypeGcBufferItem item)
        {
            writer.Write(item.UndisposedInstancesCount);
            writer.Write(item.FinalizedInstancesCount);
        }
    }
}
