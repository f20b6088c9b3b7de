/*
 * Defines ValueStorage, whose members name one numeric type or a pair ending in Int32 or Int64,
 * and RealTimeFieldFlags, six combinable bits for real-time memory fields.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Series
{
  public enum ValueStorage
  {
    Int32,
    Int64,
    Float,
    Double,
    Int32Int32,
    Int64Int32,
    FloatInt32,
    DoubleInt32,
    Int32Int64,
    Int64Int64,
    FloatInt64,
    DoubleInt64
  }

}

namespace GaltaVan.Profiler.RealTime.Memory
{
  [Flags]
  public enum RealTimeFieldFlags
  {
    Delta = 0x01,
    Gc = 0x02,
    FullGc = 0x04,
    Allocs = 0x08,
    GcSummary = 0x10,
    FullGcSummary = 0x20
  }
}
