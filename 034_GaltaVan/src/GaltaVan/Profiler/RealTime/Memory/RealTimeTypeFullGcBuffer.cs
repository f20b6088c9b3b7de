using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The live and disposed instances of a type after each full garbage collection.
    /// </summary>
    public class RealTimeTypeFullGcBuffer : CompressedBuffer<RealTimeTypeFullGcBufferItem>
    {
        // The bytes WriteItem stores for one item.
        private const int ItemSize = 16;

        internal RealTimeTypeFullGcBuffer(int linearIndexBase)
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
        internal override RealTimeTypeFullGcBufferItem ReadItem(BufferReader reader, int itemSize)
        {
            var item = new RealTimeTypeFullGcBufferItem(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt32());
            if (itemSize > ItemSize)
            {
                reader.SkipBytes(itemSize - ItemSize);
            }

            return item;
        }

        internal override void WriteItem(BinaryWriter writer, RealTimeTypeFullGcBufferItem item)
        {
            writer.Write(item.LiveInstancesCount);
            writer.Write(item.LiveBytesCount);
            writer.Write(item.DisposedInstancesCount);
        }
    }
}
