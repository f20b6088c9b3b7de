/*
 * Adds an allocated instance count and byte total to LiveCollectedComparedInfo, which holds the
 * live and collected counters. Construction and AddCore go through the base chain first, so the
 * Instance, Collected and Alloc groups are each copied or summed only when their own bit is set.
 * Flags lists those three groups.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveCollectedAllocatedComparedInfo : LiveCollectedComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		internal LiveCollectedAllocatedComparedInfo(CompactComparedInfo source) : base(source)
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
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected;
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
		/// Bulk addition of allocation counts: arguments 2 and 128 raise allocatedInstances by 2
		/// and allocatedBytes by 128.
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
