/*
 * Extends the live counters with counts of disposed, memory-leak and unreachable instances.
 * AddInstanceCore first lets the base record live and new-live data, then classifies the same
 * instance again. Reachable instances may add to the disposed and leak counts, and unreachable
 * ones add to the unreachable count and bytes. Add merges another info's four counters when
 * PointInTime is requested.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonPointInTimeCompactComparedInfo : CommonLiveCompactComparedInfo
  {
    private int m_nDisposed;
    private int m_nMemoryLeaks;
    private int m_nUnreachable;
    private long m_nBytesUnreachable;

    internal CommonPointInTimeCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.PointInTime) != 0)
      {
        this.m_nUnreachable = info.UnreachableInstancesCount;
        this.m_nBytesUnreachable = info.UnreachableBytesCount;
        this.m_nDisposed = info.DisposedInstancesCount;
        this.m_nMemoryLeaks = info.MemoryLeakInstancesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.PointInTime;

    public override int DisposedInstancesCount => this.m_nDisposed;

    public override int MemoryLeakInstancesCount => this.m_nMemoryLeaks;

    public override int UnreachableInstancesCount => this.m_nUnreachable;

    public override long UnreachableBytesCount => this.m_nBytesUnreachable;

    protected override void AddInstanceCore(InstanceState state, long size)
    {
      base.AddInstanceCore(state, size);

      // Disposed and MemoryLeak are tested separately, so one reachable instance with both flags
      // raises both counts. An unreachable 48-byte instance instead adds 1 and 48 to the
      // unreachable pair.
      if ((state & InstanceState.Reachable) != 0)
      {
        if ((state & InstanceState.Disposed) != 0)
          m_nDisposed++;
        if ((state & InstanceState.MemoryLeak) != 0)
          m_nMemoryLeaks++;
      }
      else
      {
        m_nUnreachable++;
        m_nBytesUnreachable += size;
      }
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.PointInTime) != 0)
      {
        this.m_nUnreachable += otherInfo.UnreachableInstancesCount;
        this.m_nBytesUnreachable += otherInfo.UnreachableBytesCount;
        this.m_nDisposed += otherInfo.DisposedInstancesCount;
        this.m_nMemoryLeaks += otherInfo.MemoryLeakInstancesCount;
      }
    }
  }
}
