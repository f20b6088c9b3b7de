/*
 * Adds allocation totals and undisposed and finalized counters, each with a delta, to the live and
 * point-in-time data of CommonPointInTimeCompactComparedInfo. The constructor and Add test
 * Allocations and DisposeableDisableFinalization separately. A source that carries only one of
 * these groups therefore fills just that group and leaves the other at zero. Base handling runs
 * first, filling the live and point-in-time counters before this class touches its own.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonPointInTimeAllocatedCompactComparedInfo : CommonPointInTimeCompactComparedInfo
  {
    private int m_nTotal;
    private long m_nBytesTotal;
    private int m_nUndisposed;
    private int m_nDeltaUndisposed;
    private int m_nFinalized;
    private int m_nDeltaFinalized;

    internal CommonPointInTimeAllocatedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      // Reads the flags once and reuses them for both tests.
      CompactUsageState infoState = info.UsageState;
      if ((infoState & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal = info.AllocatedInstancesCount;
        this.m_nBytesTotal = info.AllocatedBytesCount;
      }
      if ((infoState & CompactUsageState.DisposeableDisableFinalization) != 0)
      {
        this.m_nUndisposed = info.UndisposedInstancesCount;
        this.m_nDeltaUndisposed = info.DeltaUndisposedInstancesCount;
        this.m_nFinalized = info.FinalizedInstancesCount;
        this.m_nDeltaFinalized = info.DeltaFinalizedInstancesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Live | CompactUsageState.PointInTime | CompactUsageState.Allocations | CompactUsageState.DisposeableDisableFinalization;

    public override int AllocatedInstancesCount => this.m_nTotal;

    public override long AllocatedBytesCount => this.m_nBytesTotal;

    public override int UndisposedInstancesCount => this.m_nUndisposed;

    public override int DeltaUndisposedInstancesCount => this.m_nDeltaUndisposed;

    public override int FinalizedInstancesCount => this.m_nFinalized;

    public override int DeltaFinalizedInstancesCount => this.m_nDeltaFinalized;

    /// <summary>
    /// Two overloads share this name and feed different groups: this one takes an instance count
    /// and a long byte total.
    /// </summary>
    protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
    {
      this.m_nTotal += nAllocatedInstances;
      this.m_nBytesTotal += nAllocatedBytes;
    }

    /// <summary>
    /// The four-int overload updates the disposal group; arguments 2, -1, 1, 0 raise undisposed by
    /// 2, lower its delta by 1 and raise finalized by 1.
    /// </summary>
    protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances, int nFinalizedInstances, int nDeltaFinalizedInstances)
    {
      this.m_nUndisposed += nUndisposedInstances;
      this.m_nDeltaUndisposed += nDeltaUndisposedInstances;
      this.m_nFinalized += nFinalizedInstances;
      this.m_nDeltaFinalized += nDeltaFinalizedInstances;
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.Allocations) != 0)
      {
        this.m_nTotal += otherInfo.AllocatedInstancesCount;
        this.m_nBytesTotal += otherInfo.AllocatedBytesCount;
      }

      // Tested independently of Allocations, so a merge can add disposal counts alone.
      if ((state & CompactUsageState.DisposeableDisableFinalization) != 0)
      {
        this.m_nUndisposed += otherInfo.UndisposedInstancesCount;
        this.m_nDeltaUndisposed += otherInfo.DeltaUndisposedInstancesCount;
        this.m_nFinalized += otherInfo.FinalizedInstancesCount;
        this.m_nDeltaFinalized += otherInfo.DeltaFinalizedInstancesCount;
      }
    }
  }
}
