/*
 * Accumulates per-call-stack memory counters in five groups, each tied to one CallStackInfoFlags
 * bit: Live, Allocated, Undisposed, Allocations and Collected. The Add methods raise counters and
 * set the matching bit. CopyFrom loads another PartialTypeCallStackInfo, taking only the groups
 * whose bits that source has and zeroing the rest. ToFlagVariant then passes the filled object to
 * a type chosen by the exact bit combination. The flags field ties all of this together: it
 * records which groups carry data, and both copying and variant selection are driven by it.
 */
using System;

using GaltaVan.Profiler.Memory;

namespace MemoryAnalysis.Internal
{
    /// <summary>
    /// A mutable <see cref="PartialTypeCallStackInfo"/> implementation
    /// that accumulates call stack information.
    /// </summary>
    internal sealed class MutableCallStackInfo : PartialTypeCallStackInfo
    {
        /// <summary>
        /// Live group: the live, new-live, disposed and memory-leak counters, plus the unreachable
        /// pair below. AddInstanceState fills it, and CopyFrom copies it only under the Live bit.
        /// </summary>
        int liveInstancesCount;
        long liveBytesCount;
        int newLiveInstancesCount;
        long newLiveBytesCount;
        int disposedInstancesCount;
        int memoryLeakInstancesCount;
        /// <summary>
        /// Allocated group, filled in bulk by AddAllocations and copied only under the Allocated
        /// bit.
        /// </summary>
        int allocatedInstancesCount;
        long allocatedBytesCount;
        /// <summary>
        /// Undisposed group: the four values AddFinalization adds as given, copied only under the
        /// Undisposed bit.
        /// </summary>
        int undisposedInstancesCount;
        int deltaUndisposedInstancesCount;
        int finalizedInstancesCount;
        int deltaFinalizedInstancesCount;
        /// <summary>
        /// Allocations group of per-generation counts; AddGeneration counts generation 3 into the
        /// large counter.
        /// </summary>
        int gen0AllocsCount;
        int gen1AllocsCount;
        int gen2AllocsCount;
        int largeAllocsCount;
        /// <summary>
        /// Belongs to the Live group even though it tracks instances that are not reachable.
        /// </summary>
        int unreachableInstancesCount;
        long unreachableBytesCount;
        /// <summary>
        /// Collected group, raised by one instance per AddCollected call.
        /// </summary>
        int collectedInstancesCount;
        long collectedBytesCount;
        /// <summary>
        /// Records which groups carry data. It gains bits only through the Add methods and is
        /// replaced wholesale by CopyFrom or Reset.
        /// </summary>
        CallStackInfoFlags flags;

        /// <summary>
        /// Starts with every counter zero and no flags, so ToFlagVariant throws until at least one
        /// Add method or CopyFrom has set a bit.
        /// </summary>
        internal MutableCallStackInfo()
        {
        }
        
        /// <summary>
        /// Goes through CopyFrom, so a null info gives an empty instance rather than an exception.
        /// </summary>
        internal MutableCallStackInfo(PartialTypeCallStackInfo info)
        {
            this.CopyFrom(info);
        }

        /// <summary>
        /// Clears every counter and the flags, the same state CopyFrom produces for a null source.
        /// </summary>
        internal void Reset()
        {
            this.liveInstancesCount = 0;
            this.liveBytesCount = 0;
            this.newLiveInstancesCount = 0;
            this.newLiveBytesCount = 0;
            this.disposedInstancesCount = 0;
            this.memoryLeakInstancesCount = 0;
            this.allocatedInstancesCount = 0;
            this.allocatedBytesCount = 0;
            this.undisposedInstancesCount = 0;
            this.deltaUndisposedInstancesCount = 0;
            this.finalizedInstancesCount = 0;
            this.deltaFinalizedInstancesCount = 0;
            this.gen0AllocsCount = 0;
            this.gen1AllocsCount = 0;
            this.gen2AllocsCount = 0;
            this.largeAllocsCount = 0;
            this.unreachableInstancesCount = 0;
            this.unreachableBytesCount = 0;
            this.collectedInstancesCount = 0;
            this.collectedBytesCount = 0;

            this.flags = CallStackInfoFlags.None;
        }
        
        /// <summary>
        /// Takes the source flags first, then copies each group only if its bit is set. Groups
        /// whose bit is clear are zeroed, so no earlier values survive. For example, a source
        /// flagged Live and Collected fills the live, unreachable and collected counters and sets
        /// the allocated, undisposed and per-generation counters to 0, whatever the source would
        /// report for them.
        /// </summary>
        internal void CopyFrom(PartialTypeCallStackInfo info)
        {
            if (info == null)
                this.Reset();
            else
            {
                this.flags = info.Flags;

                // Live
                if ((info.Flags & CallStackInfoFlags.Live) != 0)
                {
                    this.liveInstancesCount = info.LiveInstancesCount;
                    this.liveBytesCount = info.LiveBytesCount;

                    this.unreachableInstancesCount = info.UnreachableInstancesCount;
                    this.unreachableBytesCount = info.UnreachableBytesCount;
                    this.newLiveInstancesCount = info.NewLiveInstancesCount;
                    this.newLiveBytesCount = info.NewLiveBytesCount;
                    this.disposedInstancesCount = info.DisposedInstancesCount;
                    this.memoryLeakInstancesCount = info.MemoryLeakInstancesCount;
                }
                else
                {
                    this.liveInstancesCount = 0;
                    this.liveBytesCount = 0;

                    this.unreachableInstancesCount = 0;
                    this.unreachableBytesCount = 0;
                    this.newLiveInstancesCount = 0;
                    this.newLiveBytesCount = 0;
                    this.disposedInstancesCount = 0;
                    this.memoryLeakInstancesCount = 0;
                }

                // Allocated/total instances.
                if ((info.Flags & CallStackInfoFlags.Allocated) != 0)
                {
                    this.allocatedInstancesCount = info.AllocatedInstancesCount;
                    this.allocatedBytesCount = info.AllocatedBytesCount;
                }
                else
                {
                    this.allocatedInstancesCount = 0;
                    this.allocatedBytesCount = 0;
                }

                // Undisposed
                if ((info.Flags & CallStackInfoFlags.Undisposed) != 0)
                {
                    this.undisposedInstancesCount = info.UndisposedInstancesCount;
                    this.deltaUndisposedInstancesCount = info.DeltaUndisposedInstancesCount;

                    this.finalizedInstancesCount = info.FinalizedInstancesCount;
                    this.deltaFinalizedInstancesCount = info.DeltaFinalizedInstancesCount;
                }
                else
                {
                    this.undisposedInstancesCount = 0;
                    this.deltaUndisposedInstancesCount = 0;

                    this.finalizedInstancesCount = 0;
                    this.deltaFinalizedInstancesCount = 0;
                }

                // Allocations
                if ((info.Flags & CallStackInfoFlags.Allocations) != 0)
                {
                    this.gen0AllocsCount = info.Gen0AllocsCount;
                    this.gen1AllocsCount = info.Gen1AllocsCount;
                    this.gen2AllocsCount = info.Gen2AllocsCount;
                    this.largeAllocsCount = info.LargeAllocsCount;
                }
                else
                {
                    this.gen0AllocsCount = 0;
                    this.gen1AllocsCount = 0;
                    this.gen2AllocsCount = 0;
                    this.largeAllocsCount = 0;
                }

                // Collected            
                if ((info.Flags & CallStackInfoFlags.Collected) != 0)
                {
                    this.collectedInstancesCount = info.CollectedInstancesCount;
                    this.collectedBytesCount = info.CollectedBytesCount;
                }
                else
                {
                    this.collectedInstancesCount = 0;
                    this.collectedBytesCount = 0;
                }
            }
        }

        /// <summary>
        /// Matches the whole flag value rather than single bits, so every combination needs its own
        /// case. Each case builds its result from this object. Live alone returns SG, but Live
        /// together with Allocated returns Sb. Live with Collected returns SU, the same as
        /// Collected alone.
        /// </summary>
        public PartialTypeCallStackInfo ToFlagVariant()
        {
            switch (this.flags)
            {
                case CallStackInfoFlags.Allocated:
                    return new SE(this);
                case CallStackInfoFlags.Live:
                    return new SG(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated:
                    return new Sb(this);
                case CallStackInfoFlags.Collected:
                    return new SU(this);
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Collected:
                    return new Sn(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Collected:
                    return new SU(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Collected:
                    return new Sn(this);
                // Combinations that add Undisposed mostly map to the same type as the combination
                // holding Allocated instead. For example, Live|Undisposed returns Sb, like
                // Live|Allocated.
                case CallStackInfoFlags.Undisposed:
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed:
                    return new SE(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Undisposed:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed:
                    return new Sb(this);
                case CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected:
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected:
                    return new Sn(this);
                case CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Allocations:
                    return new SF(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocations:
                    return new Sz(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Allocations:
                    return new qo(this);
                // Collected with Allocations returns qT, with or without Live, as long as neither
                // Allocated nor Undisposed is present.
                case CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                    return new qT(this);
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                    // Any combination holding Collected and Allocations plus Allocated or
                    // Undisposed returns a new MutableCallStackInfo copied from this one.
                    return new MutableCallStackInfo(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                    return new qT(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                    return new MutableCallStackInfo(this);
                case CallStackInfoFlags.Undisposed | CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Allocations:
                    return new SF(this);
                case CallStackInfoFlags.Live | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Allocations:
                    return new qo(this);
                case CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                case CallStackInfoFlags.Live | CallStackInfoFlags.Allocated | CallStackInfoFlags.Undisposed | CallStackInfoFlags.Collected | CallStackInfoFlags.Allocations:
                    return new MutableCallStackInfo(this);
                // Reached by None, as from a fresh or reset instance, and by any value not listed
                // above.
                default:
                    throw new InvalidOperationException("Invalid CallStackInfoFlags");
            }
        }

        internal override CallStackInfoFlags Flags
        {
            get { return this.flags; }
        }

        /// <summary>
        /// Each Add method sets its group's bit, and CopyFrom zeroes groups whose bit is clear. So
        /// a group that reads non-zero here always has its flag set.
        /// </summary>
        public override int LiveInstancesCount
        {
            get { return this.liveInstancesCount; }
        }

        public override long LiveBytesCount
        {
            get { return this.liveBytesCount; }
        }

        public override int NewLiveInstancesCount
        {
            get { return this.newLiveInstancesCount; }
        }

        public override long NewLiveBytesCount
        {
            get { return this.newLiveBytesCount; }
        }

        public override int DisposedInstancesCount
        {
            get { return this.disposedInstancesCount; }
        }

        public override int MemoryLeakInstancesCount
        {
            get { return this.memoryLeakInstancesCount; }
        }

        public override int AllocatedInstancesCount
        {
            get { return this.allocatedInstancesCount; }
        }

        public override long AllocatedBytesCount
        {
            get { return this.allocatedBytesCount; }
        }

        public override int UndisposedInstancesCount
        {
            get { return this.undisposedInstancesCount; }
        }

        public override int DeltaUndisposedInstancesCount
        {
            get { return this.deltaUndisposedInstancesCount; }
        }

        public override int FinalizedInstancesCount
        {
            get { return this.finalizedInstancesCount; }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get { return this.deltaFinalizedInstancesCount; }
        }

        public override int Gen0AllocsCount
        {
            get { return this.gen0AllocsCount; }
        }

        public override int Gen1AllocsCount
        {
            get { return this.gen1AllocsCount; }
        }

        public override int Gen2AllocsCount
        {
            get { return this.gen2AllocsCount; }
        }

        public override int LargeAllocsCount
        {
            get { return this.largeAllocsCount; }
        }

        public override int UnreachableInstancesCount
        {
            get { return this.unreachableInstancesCount; }
        }

        public override long UnreachableBytesCount
        {
            get { return this.unreachableBytesCount; }
        }

        public override int CollectedInstancesCount
        {
            get { return this.collectedInstancesCount; }
        }

        public override long CollectedBytesCount
        {
            get { return this.collectedBytesCount; }
        }


        /// <summary>
        /// Compares all twenty counters and ignores the flags. Two infos with different flags still
        /// compare equal when every counter matches, for example when the groups only one of them
        /// flags are all zero. A null argument returns false.
        /// </summary>
        public override bool Equals(PartialTypeCallStackInfo info)
        {
            if (info == null)
                return false;

            return (this.liveInstancesCount == info.LiveInstancesCount) &&
              (this.liveBytesCount == info.LiveBytesCount) &&
              (this.newLiveInstancesCount == info.NewLiveInstancesCount) &&
              (this.newLiveBytesCount == info.NewLiveBytesCount) &&
              (this.disposedInstancesCount == info.DisposedInstancesCount) &&
              (this.memoryLeakInstancesCount == info.MemoryLeakInstancesCount) &&
              (this.allocatedInstancesCount == info.AllocatedInstancesCount) &&
              (this.allocatedBytesCount == info.AllocatedBytesCount) &&
              (this.undisposedInstancesCount == info.UndisposedInstancesCount) &&
              (this.deltaUndisposedInstancesCount == info.DeltaUndisposedInstancesCount) &&
              (this.finalizedInstancesCount == info.FinalizedInstancesCount) &&
              (this.deltaFinalizedInstancesCount == info.DeltaFinalizedInstancesCount) &&
              (this.gen0AllocsCount == info.Gen0AllocsCount) &&
              (this.gen1AllocsCount == info.Gen1AllocsCount) &&
              (this.gen2AllocsCount == info.Gen2AllocsCount) &&
              (this.largeAllocsCount == info.LargeAllocsCount) &&
              (this.unreachableInstancesCount == info.UnreachableInstancesCount) &&
              (this.unreachableBytesCount == info.UnreachableBytesCount) &&
              (this.collectedInstancesCount == info.CollectedInstancesCount) &&
              (this.collectedBytesCount == info.CollectedBytesCount);
        }
        
        /// <summary>
        /// Adds the four counts as given and sets the Allocations bit even when all four are zero.
        /// </summary>
        internal void AddAllocsByGeneration(int gen0Allocs, int gen1Allocs, int gen2Allocs, int largeAllocs)
        {
            this.gen0AllocsCount += gen0Allocs;
            this.gen1AllocsCount += gen1Allocs;
            this.gen2AllocsCount += gen2Allocs;
            this.largeAllocsCount += largeAllocs;
            this.flags |= CallStackInfoFlags.Allocations;
        }

        /// <summary>
        /// Only the Reachable bit picks the branch. A reachable instance always counts as live, and
        /// New, Disposed and MemoryLeak each add to their own counter independently. An unreachable
        /// instance only raises the unreachable pair, and its other bits are ignored. Example:
        /// Reachable|New with size 24 adds 1 and 24 to both the live and the new-live counters.
        /// Both branches set Live, matching CopyFrom, which copies the unreachable pair under that
        /// bit.
        /// </summary>
        internal void AddInstanceState(InstanceState state, long size)
        {
            if ((state & InstanceState.Reachable) != 0)
            {
                this.liveInstancesCount++;
                this.liveBytesCount += size;
                if ((state & InstanceState.New) != 0)
                {
                    this.newLiveInstancesCount++;
                    this.newLiveBytesCount += size;
                }
                if ((state & InstanceState.Disposed) != 0)
                {
                    this.disposedInstancesCount++;
                }
                if ((state & InstanceState.MemoryLeak) != 0)
                {
                    this.memoryLeakInstancesCount++;
                }
            }
            else
            {
                this.unreachableInstancesCount++;
                this.unreachableBytesCount += size;
            }
            this.flags |= CallStackInfoFlags.Live;
        }

        /// <summary>
        /// Counts one allocation in the given generation, with 3 standing for the large counter.
        /// Any other value throws before the flags change, so a failed call leaves the object as it
        /// was.
        /// </summary>
        internal void AddGeneration(int generation)
        {
            switch (generation)
            {
                case 0:
                    this.gen0AllocsCount++;
                    break;
                case 1:
                    this.gen1AllocsCount++;
                    break;
                case 2:
                    this.gen2AllocsCount++;
                    break;
                case 3:
                    this.largeAllocsCount++;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
            }
            this.flags |= CallStackInfoFlags.Allocations;
        }

        /// <summary>
        /// Bulk counterpart of the per-instance methods: it adds whole totals as given and sets
        /// Allocated, even for zero totals.
        /// </summary>
        internal void AddAllocations(int instances, long bytes)
        {
            this.allocatedInstancesCount += instances;
            this.allocatedBytesCount += bytes;
            this.flags |= CallStackInfoFlags.Allocated;
        }
        
        /// <summary>
        /// Adds the four values as given, including any negative deltas, and sets Undisposed.
        /// </summary>
        internal void AddFinalization(int undisposedInstances, int deltaUndisposedInstances, int finalizedInstances, int deltaFinalizedInstances)
        {
            this.undisposedInstancesCount += undisposedInstances;
            this.deltaUndisposedInstancesCount += deltaUndisposedInstances;
            this.finalizedInstancesCount += finalizedInstances;
            this.deltaFinalizedInstancesCount += deltaFinalizedInstances;
            this.flags |= CallStackInfoFlags.Undisposed;
        }
        
        /// <summary>
        /// Adds exactly one instance per call whatever the byte size, so one call is needed per
        /// collected instance.
        /// </summary>
        internal void AddCollected(long bytes)
        {
            this.collectedInstancesCount++;
            this.collectedBytesCount += bytes;
            this.flags |= CallStackInfoFlags.Collected;
        }

    }
}
