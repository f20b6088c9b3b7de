/*
 * Sits at the end of the chain built on LiveUnreachableAllocatedGenerationComparedInfo and adds a
 * collected instance count and byte total, so its Flags report every group used in this document.
 * The constructor and AddCore let the base handle the other groups before touching the Collected
 * pair. That pair is copied or added only when its bit is set.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class FullComparedInfo : LiveUnreachableAllocatedGenerationComparedInfo
	{
		private int collectedInstances;

		private long collectedBytes;

		internal FullComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.Collected) != 0)
			{
				this.collectedInstances = source.CollectedInstancesCount;
				this.collectedBytes = source.CollectedBytesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates;
			}
		}

		public override int CollectedInstancesCount
		{
			get
			{
				return this.collectedInstances;
			}
		}

		public override long CollectedBytesCount
		{
			get
			{
				return this.collectedBytes;
			}
		}

		/// <summary>
		/// Each call records one collected instance: a size of 24 raises the count by 1 and the
		/// byte total by 24.
		/// </summary>
		protected override void AddCollectedInstanceCore(long size)
		{
			this.collectedInstances++;
			this.collectedBytes += size;
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.Collected) != 0)
			{
				this.collectedInstances += other.CollectedInstancesCount;
				this.collectedBytes += other.CollectedBytesCount;
			}
		}
	}
}
