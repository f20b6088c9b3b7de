/*
 * Adds a count and a byte total of collected instances to the live and generation counters of
 * CommonLiveAgedCompactComparedInfo. Both are seeded from a source, and merged in Add, only under
 * the LifeCycleTracking flag, after the base chain has processed live and age data.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveCollectedAgedCompactComparedInfo : CommonLiveAgedCompactComparedInfo
  {
    private int m_nCollected;
    private long m_nBytesCollected;
    internal CommonLiveCollectedAgedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.LifeCycleTracking) != 0)
      {
        this.m_nCollected = info.CollectedInstancesCount;
        this.m_nBytesCollected = info.CollectedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.Age | CompactUsageState.LifeCycleTracking;

    public override int CollectedInstancesCount => this.m_nCollected;

    public override long CollectedBytesCount => this.m_nBytesCollected;

    /// <summary>
    /// Each call records one collected instance: sizes 16 and 24 give a count of 2 and 40 bytes.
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
