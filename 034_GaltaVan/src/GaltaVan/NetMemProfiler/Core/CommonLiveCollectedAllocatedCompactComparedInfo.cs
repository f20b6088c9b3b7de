/*
 * Layers allocation instance and byte totals over the live and collected counters of
 * CommonLiveCollectedCompactComparedInfo. The constructor and Add let the base chain handle Live
 * and LifeCycleTracking data first. They then copy or sum the allocation totals only when the
 * Allocations flag is present.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveCollectedAllocatedCompactComparedInfo : CommonLiveCollectedCompactComparedInfo
  {
    private int m_nTotal;
    private long m_nBytesTotal;

    internal CommonLiveCollectedAllocatedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal = info.AllocatedInstancesCount;
        this.m_nBytesTotal = info.AllocatedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.Allocations | CompactUsageState.LifeCycleTracking;

    public override int AllocatedInstancesCount => this.m_nTotal;

    public override long AllocatedBytesCount => this.m_nBytesTotal;

    /// <summary>
    /// Bulk addition: a call with 3 and 96 raises the instance total by 3 and the byte total by 96.
    /// </summary>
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
