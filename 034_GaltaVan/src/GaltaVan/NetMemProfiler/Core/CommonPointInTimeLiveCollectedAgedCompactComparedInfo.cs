/*
 * Adds collected instance and byte counters to the point-in-time aged info, giving the only
 * UsageState in this document that lists all six categories. The constructor and Add let the base
 * chain handle the other categories first and touch the collected counters only under
 * LifeCycleTracking.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonPointInTimeLiveCollectedAgedCompactComparedInfo : CommonPointInTimeAgedCompactComparedInfo
  {
    private int m_nCollected;
    private long m_nBytesCollected;
    internal CommonPointInTimeLiveCollectedAgedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.LifeCycleTracking) != 0)
      {
        this.m_nCollected = info.CollectedInstancesCount;
        this.m_nBytesCollected = info.CollectedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.PointInTime | CompactUsageState.Allocations | CompactUsageState.DisposeableDisableFinalization | CompactUsageState.Age | CompactUsageState.LifeCycleTracking;

    public override int CollectedInstancesCount => this.m_nCollected;

    public override long CollectedBytesCount => this.m_nBytesCollected;

    /// <summary>
    /// Each call counts one collected instance: calls with 100 and 28 leave 2 instances and 128
    /// bytes.
    /// </summary>
    protected override void AddCollectedInstanceCore(long size)
    {
      this.m_nCollected++;
      this.m_nBytesCollected += size;
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.LifeCycleTracking) != 0)
      {
        this.m_nCollected += otherInfo.CollectedInstancesCount;
        this.m_nBytesCollected += otherInfo.CollectedBytesCount;
      }
    }
  }
}
