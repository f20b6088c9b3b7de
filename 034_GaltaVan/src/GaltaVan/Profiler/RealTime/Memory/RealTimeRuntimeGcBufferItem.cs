using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The GC counts of a runtime after a real-time report: collections per generation, the bytes
    /// moved and the root references.
    /// </summary>
    public struct RealTimeRuntimeGcBufferItem : ICompressedItem<RealTimeRuntimeGcBufferItem>
    {
        // The bytes Write stores.
        private const int ItemSize = 28;

        /// <summary>
        /// A sample built from counts alone always has generation 0.
        /// </summary>
        public RealTimeRuntimeGcBufferItem(int gen0GcCount, int gen1GcCount, int gen2GcCount, long bytesMoved, int rootReferencesCount, int nonNullRootReferencesCount)
        {
            this.Gen0GcCount = gen0GcCount;
            this.Gen1GcCount = gen1GcCount;
            this.Gen2GcCount = gen2GcCount;
            this.BytesMoved = bytesMoved;
            this.RootReferencesCount = rootReferencesCount;
            this.NonNullRootReferencesCount = nonNullRootReferencesCount;
            this.Generation = 0;
        }

        /// <summary>
        /// Only this constructor carries the notification's generation. A negative one marks the
        /// seed sample.
        /// </summary>
        internal RealTimeRuntimeGcBufferItem(RuntimeStatsNotification notification)
            : this(notification.Gen0GcCount, notification.Gen1GcCount, notification.Gen2GcCount, notification.BytesMoved,
                notification.RootReferencesCount, notification.NonNullRootReferencesCount)
        {
            this.Generation = notification.Generation;
        }

        /// <summary>
        /// Reads what Write stored; bytes of a larger stored item are skipped.
        /// </summary>
        internal RealTimeRuntimeGcBufferItem(BufferReader reader, int itemSize)
        {
            // The read order must match Write: three generation counts, BytesMoved, then the two
            // root counts. 4 + 4 + 4 + 8 + 4 + 4 = 28 bytes.
            this.Gen0GcCount = reader.ReadInt32();
            this.Gen1GcCount = reader.ReadInt32();
            this.Gen2GcCount = reader.ReadInt32();
            this.BytesMoved = reader.ReadInt64();
            this.RootReferencesCount = reader.ReadInt32();
            this.NonNullRootReferencesCount = reader.ReadInt32();
            // Write does not store Generation, so a read item always has generation 0. It is then
            // unequal to the item it was written from if that one had another generation.
            this.Generation = 0;
            // An itemSize below 28 skips nothing, and 28 bytes are still read.
            if (itemSize > ItemSize)
            {
                // Skipping the extra bytes of a larger stored item keeps the reader at the start
                // of the next item.
                reader.SkipBytes(itemSize - ItemSize);
            }
        }

        public int Gen0GcCount { get; }

        public int Gen1GcCount { get; }

        public int Gen2GcCount { get; }

        public long BytesMoved { get; }

        public int RootReferencesCount { get; }

        public int NonNullRootReferencesCount { get; }

        /// <summary>The generation of the GC; negative for a sample taken at no GC (the seed sample).</summary>
        public int Generation { get; }

        /// <summary>
        /// Stores 28 bytes, which the const ItemSize must equal. Adding a field here means changing
        /// ItemSize and the reading constructor together.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(this.Gen0GcCount);
            writer.Write(this.Gen1GcCount);
            writer.Write(this.Gen2GcCount);
            writer.Write(this.BytesMoved);
            writer.Write(this.RootReferencesCount);
            writer.Write(this.NonNullRootReferencesCount);
        }

        /// <summary>
        /// Generation is compared too, although Write leaves it out.
        /// </summary>
        public bool Equals(RealTimeRuntimeGcBufferItem other)
        {
            return this.Gen0GcCount == other.Gen0GcCount && this.Gen1GcCount == other.Gen1GcCount
                && this.Gen2GcCount == other.Gen2GcCount && this.BytesMoved == other.BytesMoved
                && this.RootReferencesCount == other.RootReferencesCount
                && this.NonNullRootReferencesCount == other.NonNullRootReferencesCount
                && this.Generation == other.Generation;
        }
    }
}
