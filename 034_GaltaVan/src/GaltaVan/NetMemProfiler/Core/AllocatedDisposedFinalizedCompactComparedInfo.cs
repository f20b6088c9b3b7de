/*
 * Keeps undisposed and finalized instance counts, each with a delta, on top of the allocation
 * totals held by the base class. The constructor copies a source's disposal counters only if the
 * source's UsageState includes DisposeableDisableFinalization, so a source without them leaves all
 * four at zero. Add first lets the base merge allocation totals, then sums the four disposal
 * counters only when the requested state carries the same flag.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class AllocatedDisposedFinalizedCompactComparedInfo : CommonAllocatedCompactComparedInfo
  {
    private int m_nUndisposed;
    private int m_nDeltaUndisposed;
    private int m_nFinalized;
    private int m_nDeltaFinalized;

    internal AllocatedDisposedFinalizedCompactComparedInfo(CompactComparedInfo info) : base(info)
    {
      if ((info.UsageState & CompactUsageState.DisposeableDisableFinalization) != 0)
      {
        m_nUndisposed = info.UndisposedInstancesCount;
        m_nDeltaUndisposed = info.DeltaUndisposedInstancesCount;
        m_nFinalized = info.FinalizedInstancesCount;
        m_nDeltaFinalized = info.DeltaFinalizedInstancesCount;
      }
    }

    /// <summary>
    /// Constructors of other infos test this flag set on their source, so reporting both categories
    /// lets them copy allocation and disposal counters from this object.
    /// </summary>
    internal override CompactUsageState UsageState => CompactUsageState.Allocations | CompactUsageState.DisposeableDisableFinalization;

    public override int UndisposedInstancesCount => m_nUndisposed;

    public override int DeltaUndisposedInstancesCount => m_nDeltaUndisposed;

    public override int FinalizedInstancesCount => m_nFinalized;

    public override int DeltaFinalizedInstancesCount => m_nDeltaFinalized;

    /// <summary>
    /// Deltas are added as given, so a negative delta argument lowers the running delta.
    /// </summary>
    protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances, int nFinalizedInstances, int nDeltaFinalizedInstances)
    {
      m_nUndisposed += nUndisposedInstances;
      m_nDeltaUndisposed += nDeltaUndisposedInstances;
      m_nFinalized += nFinalizedInstances;
      m_nDeltaFinalized += nDeltaFinalizedInstances;
    }

    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      base.Add(otherInfo, state);

      if ((state & CompactUsageState.DisposeableDisableFinalization) != 0)
      {
        m_nUndisposed += otherInfo.UndisposedInstancesCount;
        m_nDeltaUndisposed += otherInfo.DeltaUndisposedInstancesCount;
        m_nFinalized += otherInfo.FinalizedInstancesCount;
        m_nDeltaFinalized += otherInfo.DeltaFinalizedInstancesCount;
      }
    }

  }
}
