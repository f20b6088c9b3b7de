/*
 * Delegate that maps a work key to another key of the same type, for any TWorkKey.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Control;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Profiler.CallTree;
using GaltaVan.Profiler.DataCollection;
using GaltaVan.Profiler.Formatting;
using GaltaVan.Runtime;

namespace A {
    internal delegate TWorkKey WorkKeyTransform<TWorkKey>(TWorkKey workKey);
}
