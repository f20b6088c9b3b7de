using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Control;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Profiler.CallTree;
using GaltaVan.Profiler.DataCollection;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Formatting;
using GaltaVan.Runtime;

namespace A {
    /// <summary>
    /// Holds one MemoryRange value; copies of this struct copy the range.
    /// </summary>
    internal struct MemoryRangeHolder {
        internal MemoryRange Range;
    }
}
