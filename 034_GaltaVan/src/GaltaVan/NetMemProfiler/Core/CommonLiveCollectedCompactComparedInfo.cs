/*
 * Counts collected instances and their total size, on top of the live counts of
 * CommonLiveCompactComparedInfo. The collected counters are copied or merged only when
 * LifeCycleTracking is set, after the base has handled the Live flag.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveCollectedCompactComparedInfo : CommonLiveCompactComparedInfo
  {
    private int m_nCollected;
    private long m_nBytesCollected;

    internal CommonLiveCollectedCompactComparedInfo(CompactComparedInfo info)  : base(info)
    {
      if ((info.UsageState & CompactUsageState.LifeCycleTracking) != 0)
      {
        this.m_nCollected = info.CollectedInstancesCount;
        this.m_nBytesCollected = info.CollectedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.LifeCycleTracking;

    public override int CollectedInstancesCount => this.m_nCollected;

    public override long CollectedBytesCount => this.m_nBytesCollected;

    /// <summary>
    /// Counts one instance per call and adds its size, so the argument must be a single instance's
    /// size.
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
