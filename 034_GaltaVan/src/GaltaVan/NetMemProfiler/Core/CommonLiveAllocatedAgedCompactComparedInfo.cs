/*
 * Adds allocation instance and byte totals to the live and generation counters of
 * CommonLiveAgedCompactComparedInfo. The constructor lets the base chain copy live and age counts,
 * then copies the allocation totals if the source reports Allocations. Add keeps the same order:
 * the base merges live and age data, then allocation totals are summed under the Allocations flag.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveAllocatedAgedCompactComparedInfo : CommonLiveAgedCompactComparedInfo
  {
    private int m_nTotal;
    private long m_nBytesTotal;

    internal CommonLiveAllocatedAgedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal = info.AllocatedInstancesCount;
        this.m_nBytesTotal = info.AllocatedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.Allocations | CompactUsageState.Age;

    public override int AllocatedInstancesCount => this.m_nTotal;

    public override long AllocatedBytesCount => this.m_nBytesTotal;

    protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
    {
      this.m_nTotal += nAllocatedInstances;
      this.m_nBytesTotal += nAllocatedBytes;
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal += otherInfo.AllocatedInstancesCount;
        this.m_nBytesTotal += otherInfo.AllocatedBytesCount;
      }
    }
  }
}
