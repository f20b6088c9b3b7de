/*
 * Two concrete memory instance kinds, each built wholly by the MemoryResourceInstance constructor.
 * NetMemInstanceMap picks one by the record's type byte and writes it back with that byte.
 */
using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    public class HeapMemory : MemoryResourceInstance
    {
        internal HeapMemory(BinaryBlockReader reader, int fileVersion, StaticObjectDataProvider staticDataProvider)
            : base(reader, fileVersion, staticDataProvider)
        { }
    }

    public class VirtualAllocMemory : MemoryResourceInstance
    {
        internal VirtualAllocMemory(BinaryBlockReader reader, int fileVersion, StaticObjectDataProvider staticDataProvider)
            : base(reader, fileVersion, staticDataProvider)
        { }
    }
}
