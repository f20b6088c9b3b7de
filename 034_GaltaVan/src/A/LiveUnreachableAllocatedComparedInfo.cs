/*
 * Extends LiveUnreachableComparedInfo, which holds the live and instance-state counters, with both
 * the allocation pair and the four disposal counters. The constructor reads source.Flags once and
 * copies the Alloc and Disposal groups independently, so a source carrying only one of them fills
 * that group and leaves the other at zero. AddCore follows the same pattern after the base has
 * merged its groups, and Flags reports all four groups.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveUnreachableAllocatedComparedInfo : LiveUnreachableComparedInfo
	{
		private int allocatedInstances;

		private long allocatedBytes;

		private int undisposedInstances;

		private int deltaUndisposedInstances;

		private int finalizedInstances;

		private int deltaFinalizedInstances;

		internal LiveUnreachableAllocatedComparedInfo(CompactComparedInfo source) : base(source)
		{
			ComparedInfoFlags flags = source.Flags;
			if ((flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances = source.AllocatedInstancesCount;
				this.allocatedBytes = source.AllocatedBytesCount;
			}
			if ((flags & ComparedInfoFlags.Disposal) != 0)
			{
				this.undisposedInstances = source.UndisposedInstancesCount;
				this.deltaUndisposedInstances = source.DeltaUndisposedInstancesCount;
				this.finalizedInstances = source.FinalizedInstancesCount;
				this.deltaFinalizedInstances = source.DeltaFinalizedInstancesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.InstanceStates;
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

		public override int UndisposedInstancesCount
		{
			get
			{
				return this.undisposedInstances;
			}
		}

		public override int DeltaUndisposedInstancesCount
		{
			get
			{
				return this.deltaUndisposedInstances;
			}
		}

		public override int FinalizedInstancesCount
		{
			get
			{
				return this.finalizedInstances;
			}
		}

		public override int DeltaFinalizedInstancesCount
		{
			get
			{
				return this.deltaFinalizedInstances;
			}
		}

		/// <summary>
		/// Adds a batch of allocations. It shares its name with the four-argument overload below,
		/// and the parameter count tells the two apart.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			this.allocatedInstances += nAllocatedInstances;
			this.allocatedBytes += nAllocatedBytes;
		}

		/// <summary>
		/// Four-argument overload that feeds the disposal counters, one parameter per field in
		/// declaration order. For example, (1, -1, 0, 2) adds 1 to undisposed, subtracts 1 from its
		/// delta, leaves finalized unchanged and adds 2 to its delta.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances, int nFinalizedInstances, int nDeltaFinalizedInstances)
		{
			this.undisposedInstances += nUndisposedInstances;
			this.deltaUndisposedInstances += nDeltaUndisposedInstances;
			this.finalizedInstances += nFinalizedInstances;
			this.deltaFinalizedInstances += nDeltaFinalizedInstances;
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			// Alloc and Disposal are tested separately, so a flags value with only Disposal merges
			// the four disposal counters and leaves the allocation pair untouched.
			if ((flags & ComparedInfoFlags.Alloc) != 0)
			{
				this.allocatedInstances += other.AllocatedInstancesCount;
				this.allocatedBytes += other.AllocatedBytesCount;
			}
			if ((flags & ComparedInfoFlags.Disposal) != 0)
			{
				this.undisposedInstances += other.UndisposedInstancesCount;
				this.deltaUndisposedInstances += other.DeltaUndisposedInstancesCount;
				this.finalizedInstances += other.FinalizedInstancesCount;
				this.deltaFinalizedInstances += other.DeltaFinalizedInstancesCount;
			}
		}
	}
}
