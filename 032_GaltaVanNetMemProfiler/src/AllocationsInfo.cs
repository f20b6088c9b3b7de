namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Contains allocation counts for a set of types.
	/// </summary>
	public class AllocationsInfo
	{
		/// <summary>
		/// Instance counts arrive as int from the native struct and are widened to long here.
		/// </summary>
		internal AllocationsInfo( long nAllocatedInstances, long nAllocatedBytes, int nFinalizedInstances, int nUndisposedInstances )
		{
			this.AllocatedInstancesCount = nAllocatedInstances;
			this.AllocatedBytesCount = nAllocatedBytes;
			this.FinalizedInstancesCount = nFinalizedInstances;
			this.UndisposedInstancesCount = nUndisposedInstances;
		}

		/// <summary>
		/// Gets the number of allocated instances.
		/// </summary>
		public long AllocatedInstancesCount { get; }

		/// <summary>
		/// Gets the number of allocated bytes.
		/// </summary>
		public long AllocatedBytesCount { get; }

		/// <summary>
		/// Gets the number of finalized instances.
		/// </summary>
		public int FinalizedInstancesCount { get; }

		/// <summary>
		/// Gets the number of undisposed instances.
		/// </summary>
		public int UndisposedInstancesCount { get; }
	}
}
