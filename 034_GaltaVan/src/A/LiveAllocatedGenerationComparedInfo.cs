/*
 * Adds an allocated instance count and byte total on top of LiveGenerationComparedInfo, which
 * already holds the live and per-generation counters. The constructor and AddCore defer to the
 * base for the Instance and Generation groups, then handle the Alloc pair only when its bit is
 * present. Flags reports all three groups.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveAllocatedGenerationComparedInfo : LiveGenerationComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		internal LiveAllocatedGenerationComparedInfo(CompactComparedInfo source) : base(source)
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
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation;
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
			// The Alloc pair is taken from other whenever flags has the bit; other.Flags is not
			// consulted here.
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances += other.AllocatedInstancesCount;
				this.allocatedBytes += other.AllocatedBytesCount;
			}
		}
	}
}
