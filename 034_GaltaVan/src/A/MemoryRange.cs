/*
 * An address paired with a 32-bit Size, held as one value.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Metadata;

namespace A {
    internal struct MemoryRange {
        internal IntPtr Address;
        internal UInt32 Size;
    }
}
