/*
 * Defines combinable flags that select which root categories to include; All sets all five bits,
 * which is 0x1F.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory.Graph
{
  [Flags]
  public enum InstanceGraphRoots
  {
    Static = 0x01,
    Stack = 0x02,
    Finalizer = 0x04,
    GCHandle = 0x08,
    Other = 0x10,

    All = Static | Stack | Finalizer | GCHandle | Other
  }
}
