
namespace GaltaVan.Profiler.RealTime.Memory
{
	/// <summary>
	/// Represents an entry (object group) in the real-time resource profiling data for summary reports.
	/// </summary>
	/// <remarks>
	/// Used by profiling components.
	/// </remarks>
	public class RealTimeResourceSummaryEntry : RealTimeResourceEntry
	{
		private int allocedInstances;
		private long allocedBytes;
		private int allocedAssociatedInstances;
		private long allocedAssociatedBytes;
		private int totalInstances;
		private long totalBytes;
		private int totalAssociatedInstances;
		private long totalAssociatedBytes;

		internal RealTimeResourceSummaryEntry(int analysisIndex, IRealTimeDataHandler handler)
			: base(null, analysisIndex, handler)
		{
		}

		internal RealTimeResourceSummaryEntry(IRealTimeDataHandler handler)
			: base(handler, null)
		{
		}

		/// <summary>
		/// Adds the last item of a resource entry to the running sums; call it for every entry of
		/// the kind, then FlushDelta once.
		/// </summary>
		internal void AccumulateFrom(RealTimeResourceEntry entry)
		{
			RealTimeResourceDeltaBufferItem item = entry.DeltaBuffer.LastItem;
			this.allocedInstances += item.AllocedInstancesCount;
			this.allocedBytes += item.AllocedBytesCount;
			this.allocedAssociatedInstances += item.AllocedAssociatedInstancesCount;
			this.allocedAssociatedBytes += item.AllocedAssociatedBytesCount;
			this.totalInstances += item.TotalInstancesCount;
			this.totalBytes += item.TotalBytesCount;
			this.totalAssociatedInstances += item.TotalAssociatedInstancesCount;
			this.totalAssociatedBytes += item.TotalAssociatedBytesCount;
		}

		/// <summary>
		/// Stores the sums as the next item and clears them, so each report starts from zero.
		/// </summary>
		internal void FlushDelta()
		{
			this.DeltaBuffer.SetItem(this.DeltaBuffer.ExpandedTotalCount, new RealTimeResourceDeltaBufferItem(
				this.allocedInstances, this.allocedBytes, this.allocedAssociatedInstances, this.allocedAssociatedBytes,
				this.totalInstances, this.totalBytes, this.totalAssociatedInstances, this.totalAssociatedBytes));
			this.allocedInstances = this.allocedAssociatedInstances = this.totalInstances = this.totalAssociatedInstances = 0;
			this.allocedBytes = this.allocedAssociatedBytes = this.totalBytes = this.totalAssociatedBytes = 0L;
		}
	}
}
