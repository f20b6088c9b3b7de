/*
 * Defines internal enums for graph item kinds and root-path handling. GraphItemKind is stored as a
 * byte and has ten values. RootPathKinds and PathOptions are flags that can be combined; PathMode
 * uses the same values as PathOptions but is not marked as flags.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Internal;
using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.Memory.Internal
{
  internal enum GraphItemKind : byte
  {
    Kind0,
    Kind1,
    Kind2,
    Kind3,
    Kind4,
    Kind5,
    Kind6,
    Kind7,
    Kind8,
    Kind9
  }

  [Flags]
  internal enum RootPathKinds
  {
    QP = 0x01,
    HP = 0x02,
    NQP = 0x04,
    Targeting = 0x08
  }

  [Flags]
  internal enum PathOptions
  {
    None = 0x00,
    First = 0x01,
    Second = 0x02
  }

  internal enum PathMode
  {
    None = 0x00,
    First = 0x01,
    Second = 0x02
  }
}
