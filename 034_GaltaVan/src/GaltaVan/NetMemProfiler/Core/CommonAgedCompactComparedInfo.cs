/*
 * Adds four per-generation allocation counters, Gen0 to Gen2 and Large, to the allocation totals
 * of the base class. They grow in bulk through AddGenAllocsCore, one instance at a time through
 * AddGenerationInstanceCore, or through Add. Add lets the base sum the allocation totals and then
 * adds generation counts when Age is requested. The constructor seeds the counters only from a
 * source whose UsageState includes Age.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonAgedCompactComparedInfo : CommonAllocatedCompactComparedInfo
  {
    private int m_nGen0;
    private int m_nGen1;
    private int m_nGen2;
    private int m_nLarge;

    internal CommonAgedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.Age) != 0)
      {
        m_nGen0 = info.Gen0AllocsCount;
        m_nGen1 = info.Gen1AllocsCount;
        m_nGen2 = info.Gen2AllocsCount;
        m_nLarge = info.LargeAllocsCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Allocations | CompactUsageState.Age;

    public override int Gen0AllocsCount => m_nGen0;

    public override int Gen1AllocsCount => m_nGen1;

    public override int Gen2AllocsCount => m_nGen2;

    public override int LargeAllocsCount => m_nLarge;

    protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
    {
      m_nGen0 += nGen0;
      m_nGen1 += nGen1;
      m_nGen2 += nGen2;
      m_nLarge += nLarge;
    }

    protected override void AddGenerationInstanceCore(int generation)
    {
      switch (generation)
      {
          // Index 3 maps to the large counter, e.g. a call with 3 raises LargeAllocsCount by one
          // and leaves Gen0 to Gen2 unchanged.
          case 0:
            m_nGen0++;
            break;
          case 1:
            m_nGen1++;
            break;
          case 2:
            m_nGen2++;
            break;
          case 3:
            m_nLarge++;
            break;
          default:
            // Any other value, such as -1 or 4, throws before any counter changes.
            throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
      }
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.Age) != 0)
      {
        m_nGen0 += otherInfo.Gen0AllocsCount;
        m_nGen1 += otherInfo.Gen1AllocsCount;
        m_nGen2 += otherInfo.Gen2AllocsCount;
        m_nLarge += otherInfo.LargeAllocsCount;
      }
    }
  }
}
