/*
 * Holds allocation counts, an instance count and a byte total, in a CompactComparedInfo whose
 * Flags report only the Alloc group. The constructor copies both counts from source when source
 * carries Alloc and otherwise leaves them at zero. AddAllocatedInstancesCore and AddCore then add
 * to them in place.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class AllocatedComparedInfo : CompactComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		internal AllocatedComparedInfo(CompactComparedInfo source)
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
				return ComparedInfoFlags.Alloc;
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

		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			this.allocatedInstances += nAllocatedInstances;
			this.allocatedBytes += nAllocatedBytes;
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			// The flags argument, not other.Flags, decides whether other's counts are added, so a
			// mask without Alloc leaves this object unchanged.
			if ((flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances += other.AllocatedInstancesCount;
				this.allocatedBytes += other.AllocatedBytesCount;
			}
		}
	}
}
