using GaltaVan.Profiler.RealTime;
using System;
using System.IO;
using GaltaVan.Profiler.RealTime.Memory;

namespace A {
    //
    // Summary:
    //     Buffer used for compressed writing and parsing of ObsoleteRealTimeResourceGcBufferItem instances.
    internal class VCH : CompressedBuffer<ObsoleteRealTimeResourceGcBufferItem> {
        //
        // Summary:
        //     Creates a new instance.
        internal VCH() : base(0) {
        }
        //
        // Summary:
        //     Parses an ObsoleteRealTimeResourceGcBufferItem from the supplied stream.
        //
        // Parameters:
        //   reader:
        //     The stream to read from.
        //
        //   itemSize:
        //     The size of the item, in bytes.
        //
        // Returns:
        //     The parsed item.
        internal override ObsoleteRealTimeResourceGcBufferItem G(AO reader, int itemSize) {
            // itemSize is passed on to the item, so it reads only its own bytes from the stream.
            return new ObsoleteRealTimeResourceGcBufferItem(reader, itemSize);
        }
        //
        // Summary:
        //     Writing is not supported; always throws an InvalidOperationException.
        internal override void HH(BinaryWriter writer, ObsoleteRealTimeResourceGcBufferItem item) {
            // This buffer can only read. Any attempt to write an item throws.
            throw new InvalidOperationException();
        }
    }
}
