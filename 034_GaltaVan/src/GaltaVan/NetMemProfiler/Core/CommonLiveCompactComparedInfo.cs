/*
 * Keeps counts and byte totals of live instances, plus a separate pair for instances that are also
 * new, and starts the live-based chain of infos. Instances are fed one at a time through
 * AddInstanceCore. Add merges a whole other info when the Live flag is requested.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonLiveCompactComparedInfo : CompactComparedInfo
  {
    private int m_nLive;
    private long m_nBytesLive;
    private int m_nNewLive;
    private long m_nBytesNewLive;

    internal CommonLiveCompactComparedInfo(CompactComparedInfo info)
    {
      if ((info.UsageState & CompactUsageState.Live) != 0)
      {
        this.m_nLive = info.LiveInstancesCount;
        this.m_nBytesLive = info.LiveBytesCount;
        this.m_nNewLive = info.NewLiveInstancesCount;
        this.m_nBytesNewLive = info.NewLiveBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live;

    public override int LiveInstancesCount => this.m_nLive;

    public override long LiveBytesCount => this.m_nBytesLive;

    public override int NewLiveInstancesCount => this.m_nNewLive;

    public override long NewLiveBytesCount => this.m_nBytesNewLive;

    /// <summary>
    /// Only reachable instances count. A reachable, new 32-byte instance raises both the live and
    /// new-live pairs by 1 and 32. An unreachable one changes nothing here.
    /// </summary>
    protected override void AddInstanceCore(InstanceState state, long size)
    {
      if ((state & InstanceState.Reachable) != 0)
      {
        m_nLive++;
        m_nBytesLive += size;
        if ((state & InstanceState.New) != 0)
        {
          m_nNewLive++;
          m_nBytesNewLive += size;
        }
      }
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      if((state & CompactUsageState.Live) != 0)
      {
        this.m_nLive += otherInfo.LiveInstancesCount;
        this.m_nBytesLive += otherInfo.LiveBytesCount;
        this.m_nNewLive += otherInfo.NewLiveInstancesCount;
        this.m_nBytesNewLive += otherInfo.NewLiveBytesCount;
      }
    }
  }
}
