/*
 * Extends the allocation counts with four disposal counters: undisposed and finalized instances,
 * each with a delta. Construction runs the base copy of the Alloc counts first, then copies the
 * four disposal counters only when source.Flags includes Disposal. AddCore follows the same order,
 * letting the base add the Alloc counts before adding the disposal counters, and each group is
 * gated by its own bit in the flags argument.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class AllocatedDisposalComparedInfo : AllocatedComparedInfo
	{
		private int undisposedInstances;

		private int deltaUndisposedInstances;

		private int finalizedInstances;

		private int deltaFinalizedInstances;

		internal AllocatedDisposalComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.Disposal) != 0)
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
				// Reports both groups stored here; the constructors in this document test such a
				// value with a bitwise AND before reading a group.
				return ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc;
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
		/// This four-argument overload adds to the disposal counters, one parameter per field in
		/// declaration order; the two-argument overload inherited from the base adds the allocation
		/// counts.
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
