/*
 * Three update kinds with implicit values: Delta 0, GC 1, FullGC 2.
 */
using System;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels {
  public enum PlotUpdate {
    Delta,
    GC,
    FullGC
  }
}
