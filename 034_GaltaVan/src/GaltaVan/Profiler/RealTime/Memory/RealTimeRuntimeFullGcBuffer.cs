/*
 * Stores RealTimeRuntimeFullGcBufferItem entries in a CompressedBuffer by supplying how each item
 * is read from a BufferReader and written to a BinaryWriter. AddItem wraps a raw int in a new item
 * and places it at the given position through the base class's SetItem.
 */
using A;
using GaltaVan.Profiler.RealTime.Memory;
using System.IO;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public class RealTimeRuntimeFullGcBuffer : CompressedBuffer<RealTimeRuntimeFullGcBufferItem>
    {
        internal RealTimeRuntimeFullGcBuffer(int capacity)
            : base(capacity) { }

        internal override bool ItemsWithoutSize
        {
            get { return false; }
        }

        internal override RealTimeRuntimeFullGcBufferItem ReadItem(BufferReader reader, int index)
        {
            return new RealTimeRuntimeFullGcBufferItem(reader, index);
        }

        internal override void WriteItem(BinaryWriter writer, RealTimeRuntimeFullGcBufferItem item)
        {
            item.Write(writer);
        }

        internal void AddItem(int position, int value)
        {
            var item = new RealTimeRuntimeFullGcBufferItem(value);
            SetItem(position, item);
        }
    }
}
