using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The object references of a runtime's heap found at a full GC.
    /// </summary>
    public struct RealTimeRuntimeFullGcBufferItem : ICompressedItem<RealTimeRuntimeFullGcBufferItem>
    {
        public RealTimeRuntimeFullGcBufferItem(int objectReferencesCount)
        {
            this.ObjectReferencesCount = objectReferencesCount;
        }

        /// <summary>
        /// Reads what Write stored; bytes of a larger stored item are skipped.
        /// </summary>
        internal RealTimeRuntimeFullGcBufferItem(BufferReader reader, int itemSize)
        {
            this.ObjectReferencesCount = reader.ReadInt32();
            if (itemSize > sizeof(int))
            {
                reader.SkipBytes(itemSize - sizeof(int));
            }
        }

        public int ObjectReferencesCount { get; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(this.ObjectReferencesCount);
        }

        public bool Equals(RealTimeRuntimeFullGcBufferItem other)
        {
            return this.ObjectReferencesCount == other.ObjectReferencesCount;
        }
    }
}
