/*
 * Combines the live instance counters of LiveComparedInfo with an allocated instance count and
 * byte total. Construction and AddCore call into the base first for the Instance group. They then
 * copy or add the Alloc pair only when that bit is set in source.Flags or in the flags argument.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveAllocatedComparedInfo : LiveComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		internal LiveAllocatedComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances = source.AllocatedInstancesCount;
				this.allocatedBytes = source.AllocatedBytesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc;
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
		/// Adds a batch rather than a single instance: passing 3 and 96 raises the two fields by 3
		/// and 96.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			this.allocatedInstances += nAllocatedInstances;
			this.allocatedBytes += nAllocatedBytes;
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances += other.AllocatedInstancesCount;
				this.allocatedBytes += other.AllocatedBytesCount;
			}
		}
	}
}
