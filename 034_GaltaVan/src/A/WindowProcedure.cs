/*
 * Window procedure shape: handle, message id, wParam and lParam in, an IntPtr result out.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Metadata;

namespace A {
    internal delegate IntPtr WindowProcedure(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
}
