using GaltaVan.Profiler.Memory;

namespace A
{
	/// <summary>
	/// Totals for the Allocated group (flag R) alone, with no Live counts.
	/// </summary>
	internal class AllocatedComparedInfo : CompactComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		internal AllocatedComparedInfo(CompactComparedInfo source)
		{
			// Allocated totals copy only when the source carries R.
			if ((source.KD & AZD.R) != 0)
			{
				this.allocatedInstances = source.AllocatedInstancesCount;
				this.allocatedBytes = source.AllocatedBytesCount;
			}
		}

		internal override AZD KD
		{
			get
			{
				return AZD.R;
			}
		}

		public override int AllocatedInstancesCount
		{
			get
			{
				return this.allocatedInstances;
			}
		}

		public override long AllocatedBytesCount
		{
			get
			{
				return this.allocatedBytes;
			}
		}

		/// <summary>
		/// Adds batches: counts and bytes already summed elsewhere, not one instance at a time.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			this.allocatedInstances += nAllocatedInstances;
			this.allocatedBytes += nAllocatedBytes;
		}

		internal override void XD(CompactComparedInfo other, AZD flags)
		{
			// Merges only when flags include R.
			if ((flags & AZD.R) != 0)
			{
				this.allocatedInstances += other.AllocatedInstancesCount;
				this.allocatedBytes += other.AllocatedBytesCount;
			}
		}
	}
}
