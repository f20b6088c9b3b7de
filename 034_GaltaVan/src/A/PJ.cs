/*
 * Event handler shape receiving the sender object and a JJ argument.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Metadata;

namespace A {
    internal delegate void ItemEventHandler(object source, JJ e);
}
