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
    /// Follows the usual event shape of a sender and its argument.
    /// </summary>
    internal delegate void ItemEventHandler(object source, JJ e);
}
