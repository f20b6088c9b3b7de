/*
 * Concrete statistics holders derived from CompactComparedInfo, each storing only the counter
 * groups named by the HDH flag set its PH override returns. Each constructor copies counters from
 * another CompactComparedInfo, but only the groups whose flag appears in that source's PH, so any
 * other group starts at zero. Counters then grow in two ways: the Add...Core overrides tally
 * single instances or batches, and EH adds another info's counters for the groups named by its
 * kind argument. Derived classes call their base constructor and base EH first, so each level
 * fills its ancestors' groups before its own.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace A
{
	#region Comparison classes 

	/// <summary>
	/// Holds the HDH.C counter group: instance and byte totals for reachable instances, plus the
	/// subset also marked new. It is the base of every class in this file except
	/// AllocatedComparedInfo.
	/// </summary>
	internal class LiveComparedInfo : CompactComparedInfo
	{
        /// <summary>
        /// Through AddInstanceCore the new counters only rise for instances that are also
        /// reachable, so there they never exceed the live counters.
        /// </summary>
        private int liveInstances;
        private long liveBytes;
        private int newLiveInstances;
        private long newLiveBytes;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveComparedInfo( CompactComparedInfo info )
		{
			// When the source's PH lacks C, nothing is copied and all four counters stay at zero.
			if ((info.PH & HDH.C) != 0)
			{
				liveInstances = info.LiveInstancesCount;
				liveBytes = info.LiveBytesCount;
				newLiveInstances = info.NewLiveInstancesCount;
				newLiveBytes = info.NewLiveBytesCount;
			}
		}

		/// <summary>
		/// The flag set reported here is what another info built from this object tests in its
		/// constructor, so it decides which groups get copied.
		/// </summary>
		internal override HDH PH
		{
			get { return HDH.C; }
		}

		public override int LiveInstancesCount
		{
			get { return liveInstances; }
		}

		public override long LiveBytesCount
		{
			get { return liveBytes; }
		}

		public override int NewLiveInstancesCount
		{
			get { return newLiveInstances; }
		}

		public override long NewLiveBytesCount
		{
			get { return newLiveBytes; }
		}

		protected override void AddInstanceCore(InstanceState state, long size)
		{
            // Only reachable instances count as live; a state with New but not Reachable adds
            // nothing here. Example: Reachable|New with size 40 raises liveInstances and
            // newLiveInstances by 1 and liveBytes and newLiveBytes by 40.
            if ((state & InstanceState.Reachable) != 0)
            {
                liveInstances++;
                liveBytes += size;
                if ((state & InstanceState.New) != 0)
                {
                    newLiveInstances++;
                    newLiveBytes += size;
                }
            }
		}

		/// <summary>
		/// The kind argument, not info.PH, decides whether the C group is merged, so the caller
		/// chooses which groups to accumulate.
		/// </summary>
		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			if ((kind & HDH.C) != 0)
			{
				liveInstances += info.LiveInstancesCount;
				liveBytes += info.LiveBytesCount;
				newLiveInstances += info.NewLiveInstancesCount;
				newLiveBytes += info.NewLiveBytesCount;
			}
		}
	}

    /// <summary>
    /// Adds the W group to the live counters: disposed and memory-leak counts among reachable
    /// instances, and the count and bytes of unreachable ones.
    /// </summary>
    internal class LiveStateComparedInfo : LiveComparedInfo
    {
        /// <summary>
        /// Disposed and memory-leak tallies are counts only; only the unreachable pair also tracks
        /// bytes.
        /// </summary>
        private int disposedInstances;
        private int memoryLeakInstances;
        private int unreachableInstances;
        private long unreachableBytes;

        /// <summary>
        /// Constructs a CompactComparedInfo with live info.
        /// </summary>
        internal LiveStateComparedInfo(CompactComparedInfo info)
            : base(info)
        {
            // The base constructor has already copied the C group; the W group is copied only if
            // the source also reports W.
            if ((info.PH & HDH.W) != 0)
            {
                unreachableInstances = info.UnreachableInstancesCount;
                unreachableBytes = info.UnreachableBytesCount;
                disposedInstances = info.DisposedInstancesCount;
                memoryLeakInstances = info.MemoryLeakInstancesCount;
            }

        }

        internal override HDH PH
        {
            get { return HDH.C | HDH.W; }
        }

        public override int DisposedInstancesCount
        {
            get { return disposedInstances; }
        }

        public override int MemoryLeakInstancesCount
        {
            get { return memoryLeakInstances; }
        }

        public override int UnreachableInstancesCount
        {
            get { return unreachableInstances; }
        }

        public override long UnreachableBytesCount
        {
            get { return unreachableBytes; }
        }

        protected override void AddInstanceCore(InstanceState state, long size)
        {
            // The base call comes first so the same instance also updates the C group before the W
            // group is split on reachability.
            base.AddInstanceCore(state, size);
            
            // Disposed and leak flags are examined only for reachable instances. Example: a
            // Disposed state without Reachable, size 24, adds 1 to unreachableInstances and 24 to
            // unreachableBytes but nothing to disposedInstances.
            if ((state & InstanceState.Reachable) != 0)
            {
                if ((state & InstanceState.Disposed) != 0)
                {
                    disposedInstances++;
                }

                if ((state & InstanceState.MemoryLeak) != 0)
                {
                    memoryLeakInstances++;
                }
            }
            else
            {
                unreachableInstances++;
                unreachableBytes += size;
            }
        }

        internal override void EH(CompactComparedInfo info, HDH kind)
        {
            // Chaining to LiveComparedInfo first means a kind containing both C and W merges both
            // groups in one call.
            base.EH(info, kind);
            if ((kind & HDH.W) != 0)
            {
                unreachableInstances += info.UnreachableInstancesCount;
                unreachableBytes += info.UnreachableBytesCount;
                disposedInstances += info.DisposedInstancesCount;
                memoryLeakInstances += info.MemoryLeakInstancesCount;
            }
        }
    }

	/// <summary>
	/// Adds the A group: the count and bytes of instances reported through
	/// AddCollectedInstanceCore.
	/// </summary>
	internal class LiveCollectedComparedInfo : LiveComparedInfo
	{
		private int collectedInstances;
		private long collectedBytes;

        /// <summary>
        /// Constructs a CompactComparedInfo with live info.
        /// </summary>
        internal LiveCollectedComparedInfo(CompactComparedInfo info)
            : base(info)
        {
            if ((info.PH & HDH.A) != 0)
            {
                collectedInstances = info.CollectedInstancesCount;
                collectedBytes = info.CollectedBytesCount;
            }
        }

        internal override HDH PH
		{
			get { return HDH.C | HDH.A; }
		}

		public override int CollectedInstancesCount
		{
			get { return collectedInstances; }
		}

		public override long CollectedBytesCount
		{
			get { return collectedBytes; }
		}

        /// <summary>
        /// Each call records exactly one instance; a size of 0 raises only the count.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            collectedInstances++;
            collectedBytes += size;
        }

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
            base.EH(info, kind);
			if ((kind & HDH.A) != 0)
			{
				collectedInstances += info.CollectedInstancesCount;
				collectedBytes += info.CollectedBytesCount;
			}
		}
	}

	/// <summary>
	/// Carries only the N group. Unlike the other classes here it does not derive from
	/// LiveComparedInfo, so its PH omits C and its EH ignores the C flag.
	/// </summary>
	internal class AllocatedComparedInfo : CompactComparedInfo
	{
		private int allocatedInstances;
		private long allocatedBytes;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal AllocatedComparedInfo( CompactComparedInfo info )
		{
			if ((info.PH & HDH.N) != 0)
			{
				allocatedInstances = info.AllocatedInstancesCount;
				allocatedBytes = info.AllocatedBytesCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.N; }
		}

		public override int AllocatedInstancesCount
		{
			get { return allocatedInstances; }
		}

		public override long AllocatedBytesCount
		{
			get { return allocatedBytes; }
		}

		/// <summary>
		/// Adds a batch rather than one instance: both arguments are summed into the totals as
		/// given, so negative values would lower them.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			allocatedInstances += nAllocatedInstances;
			allocatedBytes += nAllocatedBytes;
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances += info.AllocatedInstancesCount;
				allocatedBytes += info.AllocatedBytesCount;
			}
		}
	}

	/// <summary>
	/// Combines the C group from LiveComparedInfo with its own N-group allocation totals.
	/// </summary>
	internal class LiveAllocatedComparedInfo : LiveComparedInfo
	{
		private int allocatedInstances;
		private long allocatedBytes;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveAllocatedComparedInfo( CompactComparedInfo info )
			:base(info)
		{
			if ((info.PH & HDH.N) != 0)
			{
				allocatedInstances = info.AllocatedInstancesCount;
				allocatedBytes = info.AllocatedBytesCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.N; }
		}

		public override int AllocatedInstancesCount
		{
			get { return allocatedInstances; }
		}

		public override long AllocatedBytesCount
		{
			get { return allocatedBytes; }
		}

		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			allocatedInstances += nAllocatedInstances;
			allocatedBytes += nAllocatedBytes;
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			base.EH(info, kind);
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances += info.AllocatedInstancesCount;
				allocatedBytes += info.AllocatedBytesCount;
			}
		}
	}

	/// <summary>
	/// Extends the C and W groups with N-group allocation totals and an H group of undisposed and
	/// finalized counts, each with a delta companion.
	/// </summary>
	internal class LiveStateAllocatedComparedInfo : LiveStateComparedInfo
	{
		private int allocatedInstances;
		private long allocatedBytes;
		private int undisposedInstances;
		private int deltaUndisposedInstances;
		private int finalizedInstances;
		private int deltaFinalizedInstances;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveStateAllocatedComparedInfo( CompactComparedInfo info )
			: base(info)
		{
			// The source's flag set is read once and tested separately for N and H, so a source
			// may supply either group alone.
			HDH kind = info.PH;
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances = info.AllocatedInstancesCount;
				allocatedBytes = info.AllocatedBytesCount;
			}
			if ((kind & HDH.H) != 0)
			{
				undisposedInstances = info.UndisposedInstancesCount;
				deltaUndisposedInstances = info.DeltaUndisposedInstancesCount;
				finalizedInstances = info.FinalizedInstancesCount;
				deltaFinalizedInstances = info.DeltaFinalizedInstancesCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.W | HDH.N | HDH.H; }
		}

		public override int AllocatedInstancesCount
		{
			get { return allocatedInstances; }
		}

		public override long AllocatedBytesCount
		{
			get { return allocatedBytes; }
		}

		public override int UndisposedInstancesCount
		{
			get { return undisposedInstances; }
		}

		public override int DeltaUndisposedInstancesCount
		{
			get { return deltaUndisposedInstances; }
		}

		public override int FinalizedInstancesCount
		{
			get { return finalizedInstances; }
		}

		public override int DeltaFinalizedInstancesCount
		{
			get { return deltaFinalizedInstances; }
		}

		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			allocatedInstances += nAllocatedInstances;
			allocatedBytes += nAllocatedBytes;
		}

		/// <summary>
		/// This four-argument overload feeds the H group, not the allocation totals; each value is
		/// added as given.
		/// </summary>
		protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances,
			int nFinalizedInstances, int nDeltaFinalizedInstances)
		{
			undisposedInstances += nUndisposedInstances;
			deltaUndisposedInstances += nDeltaUndisposedInstances;
			finalizedInstances += nFinalizedInstances;
			deltaFinalizedInstances += nDeltaFinalizedInstances;
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			base.EH(info, kind);
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances += info.AllocatedInstancesCount;
				allocatedBytes += info.AllocatedBytesCount;
			}
			if ((kind & HDH.H) != 0)
			{
				undisposedInstances += info.UndisposedInstancesCount;
				deltaUndisposedInstances += info.DeltaUndisposedInstancesCount;
				finalizedInstances += info.FinalizedInstancesCount;
				deltaFinalizedInstances += info.DeltaFinalizedInstancesCount;
			}
		}
	}

	/// <summary>
	/// Carries the C, A and N groups: C and A come from its bases, and the N fields are its own.
	/// </summary>
	internal class LiveCollectedAllocatedComparedInfo : LiveCollectedComparedInfo
	{
		private int allocatedInstances;
		private long allocatedBytes;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveCollectedAllocatedComparedInfo(CompactComparedInfo info)
			: base(info)
		{
			if ((info.PH & HDH.N) != 0)
			{
				allocatedInstances = info.AllocatedInstancesCount;
				allocatedBytes = info.AllocatedBytesCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.N | HDH.A; }
		}

		public override int AllocatedInstancesCount
		{
			get { return allocatedInstances; }
		}

		public override long AllocatedBytesCount
		{
			get { return allocatedBytes; }
		}

		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			allocatedInstances += nAllocatedInstances;
			allocatedBytes += nAllocatedBytes;
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			base.EH(info, kind);
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances += info.AllocatedInstancesCount;
				allocatedBytes += info.AllocatedBytesCount;
			}
		}
	}

	/// <summary>
	/// Adds the R group: one allocation tally for each generation value 0, 1 and 2, plus one for
	/// value 3.
	/// </summary>
	internal class LiveGenerationComparedInfo : LiveComparedInfo
	{
		private int gen0Allocs;
		private int gen1Allocs;
		private int gen2Allocs;
		private int largeAllocs;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveGenerationComparedInfo(CompactComparedInfo info)
			:base(info)
		{
			if ((info.PH & HDH.R) != 0)
			{
				gen0Allocs = info.Gen0AllocsCount;
				gen1Allocs = info.Gen1AllocsCount;
				gen2Allocs = info.Gen2AllocsCount;
				largeAllocs = info.LargeAllocsCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.R; }
		}

		public override Int32 Gen0AllocsCount
		{
			get { return gen0Allocs; }
		}

		public override Int32 Gen1AllocsCount
		{
			get { return gen1Allocs; }
		}

		public override Int32 Gen2AllocsCount
		{
			get { return gen2Allocs; }
		}

		public override Int32 LargeAllocsCount
		{
			get { return largeAllocs; }
		}

		/// <summary>
		/// Batch form: the four counts are added as given, unlike AddGenerationInstanceCore, which
		/// adds one to a single tally.
		/// </summary>
		protected override void AddGenAllocsCore(Int32 nGen0,
			Int32 nGen1, Int32 nGen2, Int32 nLarge)
		{
			gen0Allocs += nGen0;
			gen1Allocs += nGen1;
			gen2Allocs += nGen2;
			largeAllocs += nLarge;
		}

		protected override void AddGenerationInstanceCore(int generation)
		{
			// Generation 3 is counted in largeAllocs. Any other value, such as 4 or -1, throws
			// ArgumentException and leaves every counter unchanged.
			switch (generation)
			{
				case 0:
					gen0Allocs++;
					break;
				case 1:
					gen1Allocs++;
					break;
				case 2:
					gen2Allocs++;
					break;
				case 3:
					largeAllocs++;
					break;
				default:
					throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
			}
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			base.EH(info, kind);
			if ((kind & HDH.R) != 0)
			{
				gen0Allocs += info.Gen0AllocsCount;
				gen1Allocs += info.Gen1AllocsCount;
				gen2Allocs += info.Gen2AllocsCount;
				largeAllocs += info.LargeAllocsCount;
			}
		}
	}

	/// <summary>
	/// Carries the C, N and R groups. Its allocation totals are separate fields from those in
	/// LiveAllocatedComparedInfo because the two classes sit on different branches.
	/// </summary>
	internal class LiveAllocatedGenerationComparedInfo : LiveGenerationComparedInfo
	{
		private int allocatedInstances;
		private long allocatedBytes;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveAllocatedGenerationComparedInfo( CompactComparedInfo info )
			:base(info)
		{
			if ((info.PH & HDH.N) != 0)
			{
				allocatedInstances = info.AllocatedInstancesCount;
				allocatedBytes = info.AllocatedBytesCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.N | HDH.R; }
		}

		public override int AllocatedInstancesCount
		{
			get { return allocatedInstances; }
		}

		public override long AllocatedBytesCount
		{
			get { return allocatedBytes; }
		}

		protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
		{
			allocatedInstances += nAllocatedInstances;
			allocatedBytes += nAllocatedBytes;
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
			base.EH(info, kind);
			if ((kind & HDH.N) != 0)
			{
				allocatedInstances += info.AllocatedInstancesCount;
				allocatedBytes += info.AllocatedBytesCount;
			}
		}
	}

	/// <summary>
	/// Adds the R group on top of C, W, N and H. Its generation fields and methods repeat
	/// LiveGenerationComparedInfo's logic because it inherits from LiveStateAllocatedComparedInfo
	/// instead.
	/// </summary>
	internal class LiveStateAllocatedGenerationComparedInfo : LiveStateAllocatedComparedInfo
	{
		private int gen0Allocs;
		private int gen1Allocs;
		private int gen2Allocs;
		private int largeAllocs;

		/// <summary>
		/// Constructs a CompactComparedInfo with live info.
		/// </summary>
		internal LiveStateAllocatedGenerationComparedInfo( CompactComparedInfo info )
			:base(info)
		{
			if ((info.PH & HDH.R) != 0)
			{
				gen0Allocs = info.Gen0AllocsCount;
				gen1Allocs = info.Gen1AllocsCount;
				gen2Allocs = info.Gen2AllocsCount;
				largeAllocs = info.LargeAllocsCount;
			}
		}

		internal override HDH PH
		{
			get { return HDH.C | HDH.W | HDH.N | HDH.H | HDH.R; }
		}

		public override Int32 Gen0AllocsCount
		{
			get { return gen0Allocs; }
		}

		public override Int32 Gen1AllocsCount
		{
			get { return gen1Allocs; }
		}

		public override Int32 Gen2AllocsCount
		{
			get { return gen2Allocs; }
		}

		public override Int32 LargeAllocsCount
		{
			get { return largeAllocs; }
		}

		protected override void AddGenAllocsCore(Int32 nGen0,
			Int32 nGen1, Int32 nGen2, Int32 nLarge)
		{
			gen0Allocs += nGen0;
			gen1Allocs += nGen1;
			gen2Allocs += nGen2;
			largeAllocs += nLarge;
		}

		protected override void AddGenerationInstanceCore(int generation)
		{
			// Same mapping as in LiveGenerationComparedInfo: 3 goes to largeAllocs, and anything
			// outside 0 to 3 throws.
			switch (generation)
			{
				case 0:
					gen0Allocs++;
					break;
				case 1:
					gen1Allocs++;
					break;
				case 2:
					gen2Allocs++;
					break;
				case 3:
					largeAllocs++;
					break;
				default:
					throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
			}
		}

		internal override void EH(CompactComparedInfo info, HDH kind)
		{
            base.EH(info, kind);
			if ((kind & HDH.R) != 0)
			{
				gen0Allocs += info.Gen0AllocsCount;
				gen1Allocs += info.Gen1AllocsCount;
				gen2Allocs += info.Gen2AllocsCount;
				largeAllocs += info.LargeAllocsCount;
			}
		}
	}

	/// <summary>
	/// Carries all six groups used in this file. The A counters are declared again here because
	/// LiveCollectedComparedInfo is not among its bases.
	/// </summary>
	internal class FullComparedInfo : LiveStateAllocatedGenerationComparedInfo
	{
        private int collectedInstances;
        private long collectedBytes;

        /// <summary>
        /// Constructs a CompactComparedInfo with live info.
        /// </summary>
        internal FullComparedInfo(CompactComparedInfo info)
            : base(info)
        {
            if ((info.PH & HDH.A) != 0)
            {
                collectedInstances = info.CollectedInstancesCount;
                collectedBytes = info.CollectedBytesCount;
            }
        }

        internal override HDH PH
        {
            // Every flag used by the other classes appears here, so an info constructed from a
            // FullComparedInfo can copy every group it supports.
            get { return HDH.C | HDH.W | HDH.N | HDH.H | HDH.A | HDH.R; }
        }

        public override int CollectedInstancesCount
        {
            get { return collectedInstances; }
        }

        public override long CollectedBytesCount
        {
            get { return collectedBytes; }
        }

        protected override void AddCollectedInstanceCore(long size)
        {
            collectedInstances++;
            collectedBytes += size;
        }

        internal override void EH(CompactComparedInfo info, HDH kind)
        {
            // One call merges every group named in kind: each level of the base chain handles its
            // own flags before this level adds A.
            base.EH(info, kind);
            if ((kind & HDH.A) != 0)
            {
                collectedInstances += info.CollectedInstancesCount;
                collectedBytes += info.CollectedBytesCount;
            }
        }
    }

	#endregion Comparison classes 
}
