/*
 * Adds Gen0, Gen1, Gen2 and Large counters to the point-in-time chain, whose base already holds
 * live, point-in-time, allocation and disposal data, so UsageState lists five categories. The
 * constructor and Add defer to CommonPointInTimeAllocatedCompactComparedInfo first. They then copy
 * or sum generation counts only when Age is set in the source or the requested state.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonPointInTimeAgedCompactComparedInfo : CommonPointInTimeAllocatedCompactComparedInfo
  {
    private int m_nGen0;
    private int m_nGen1;
    private int m_nGen2;
    private int m_nLarge;

    internal CommonPointInTimeAgedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.Age) != 0)
      {
        this.m_nGen0 = info.Gen0AllocsCount;
        this.m_nGen1 = info.Gen1AllocsCount;
        this.m_nGen2 = info.Gen2AllocsCount;
        this.m_nLarge = info.LargeAllocsCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.PointInTime | CompactUsageState.Allocations | CompactUsageState.DisposeableDisableFinalization | CompactUsageState.Age;

    public override int Gen0AllocsCount => this.m_nGen0;

    public override int Gen1AllocsCount => this.m_nGen1;

    public override int Gen2AllocsCount => this.m_nGen2;

    public override int LargeAllocsCount => this.m_nLarge;

    protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
    {
      this.m_nGen0 += nGen0;
      this.m_nGen1 += nGen1;
      this.m_nGen2 += nGen2;
      this.m_nLarge += nLarge;
    }

    /// <summary>
    /// Maps a generation index to one counter: calls with 1, 2 and 3 add one each to Gen1, Gen2 and
    /// Large.
    /// </summary>
    protected override void AddGenerationInstanceCore(int generation)
    {
      switch (generation)
      {
        case 0:
          this.m_nGen0++;
          break;
        case 1:
          this.m_nGen1++;
          break;
        case 2:
          this.m_nGen2++;
          break;
        case 3:
          this.m_nLarge++;
          break;
        default:
          // Out-of-range values throw ArgumentException without touching any counter.
          throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
      }
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.Age) != 0)
      {
        this.m_nGen0 += otherInfo.Gen0AllocsCount;
        this.m_nGen1 += otherInfo.Gen1AllocsCount;
        this.m_nGen2 += otherInfo.Gen2AllocsCount;
        this.m_nLarge += otherInfo.LargeAllocsCount;
      }
    }
  }
}
