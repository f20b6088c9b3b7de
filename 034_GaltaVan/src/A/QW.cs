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
    /// Matches the Win32 window procedure signature; keep a live reference to the delegate while
    /// native code can still call it.
    /// </summary>
    internal delegate IntPtr WindowProcedure(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
}
