/*
 * Keeps a running instance count and byte total of allocations and starts the allocation-based
 * chain of infos. The constructor copies a source's totals only when its UsageState has
 * Allocations, and Add sums another info's totals under the same flag test.
 */
namespace GaltaVan.NetMemProfiler.Core
{
  using GaltaVan.Profiler.Memory;

  internal class CommonAllocatedCompactComparedInfo : CompactComparedInfo
  {
    private int m_nTotal;
    private long m_nBytesTotal;

    internal CommonAllocatedCompactComparedInfo(CompactComparedInfo info)
    {
      if ((info.UsageState & CompactUsageState.Allocations) != 0)
      {
        m_nTotal = info.AllocatedInstancesCount;
        m_nBytesTotal = info.AllocatedBytesCount;
      }
    }

    internal override CompactUsageState UsageState => CompactUsageState.Allocations;

    public override int AllocatedInstancesCount => m_nTotal;

    public override long AllocatedBytesCount => m_nBytesTotal;

    protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
    {
      m_nTotal += nAllocatedInstances;
      m_nBytesTotal += nAllocatedBytes;
    }

    /// <summary>
    /// Does not call base.Add, so merging in subclasses that chain here ends at this method.
    /// </summary>
    internal override void Add(CompactComparedInfo otherInfo, CompactUsageState state)
    {
      if ((state & CompactUsageState.Allocations) != 0)
      {
        m_nTotal += otherInfo.AllocatedInstancesCount;
        m_nBytesTotal += otherInfo.AllocatedBytesCount;
      }
    }
  }
}
