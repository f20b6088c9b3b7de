/*
 * Wraps a single MemoryRange, the address-and-size pair, as its only field.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Metadata;

namespace A {
    internal struct MemoryRangeHolder {
        internal MemoryRange Range;
    }
}
