/*
 * Combines the live instance counts of CommonLiveCompactComparedInfo with allocation instance and
 * byte totals. Both construction and Add run the base's live handling first and then handle the
 * allocation totals under the Allocations flag, so a source without allocation data leaves the
 * totals at zero.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveAllocatedCompactComparedInfo : CommonLiveCompactComparedInfo
  {
    private int m_nTotal;
    private long m_nBytesTotal;

    internal CommonLiveAllocatedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal = info.AllocatedInstancesCount;
        this.m_nBytesTotal = info.AllocatedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.Allocations;

    public override int AllocatedInstancesCount => this.m_nTotal;

    public override long AllocatedBytesCount => this.m_nBytesTotal;

    /// <summary>
    /// Adds the given amounts rather than incrementing by one, so a single call can record many
    /// allocations at once.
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
