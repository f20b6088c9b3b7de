namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Contains counts of surviving instances for a set of types.
	/// </summary>
	public class InstancesInfo
	{
		/// <summary>
		/// Counts are int and byte totals are long, matching the native LiveInstancesData layout.
		/// </summary>
		internal InstancesInfo( int nInstances, long nBytes, int nNewInstances, long nNewBytes )
		{
			this.InstancesCount = nInstances;
			this.BytesCount = nBytes;
			this.NewInstancesCount = nNewInstances;
			this.NewBytesCount = nNewBytes;
		}

		/// <summary>
		/// Gets the number of live instances.
		/// </summary>
		public int InstancesCount { get; }

		/// <summary>
		/// Gets the number of bytes used by the live instances.
		/// </summary>
		public long BytesCount { get; }

		/// <summary>
		/// Gets the number of new live instances.
		/// </summary>
		public int NewInstancesCount { get; }

		/// <summary>
		/// Gets the number of bytes used by the new live instances.
		/// </summary>
		public long NewBytesCount { get; }
	}
}
