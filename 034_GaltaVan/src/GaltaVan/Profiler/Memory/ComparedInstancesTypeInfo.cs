/*
 * Keeps per-type counters for a memory comparison, where each class holds only the groups of
 * counts named by its Flags: live and new instances, unreachable, disposed and leaked instances,
 * collected instances, allocations, and the undisposed and finalized totals kept with allocations.
 * Each class can be built from another CompactComparedInfo. A group is copied only when the
 * source's Flags carry that group's bit, so converting to a wider class keeps the shared counts
 * and starts the added groups at zero. Single instances are counted through the AddInstanceCore,
 * AddCollectedInstanceCore and AddAllocatedInstancesCore overrides. Add merges another info's
 * totals for the groups named by its flags argument, and derived classes call the base method
 * first so the live counts stay in step with their extra groups.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Live counts cover reachable instances only. When they are filled through AddInstanceCore,
    /// the new counts are a subset of the live ones.
    /// </summary>
    class ComparisonInfoBasic : CompactComparedInfo
    {
        private int liveInstancesCount;
        private long liveBytesCount;
        private int newInstancesCount;
        private long newBytesCount;

        /// <summary>
        /// Copies the live group only when the source reports LiveInstances. A source without it,
        /// such as a ComparisonInfoWithAllocCount whose Flags are Allocated alone, leaves all four
        /// fields at zero.
        /// </summary>
        internal ComparisonInfoBasic(CompactComparedInfo original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.LiveInstances) != 0)
            {
                liveInstancesCount = original.LiveInstancesCount;
                liveBytesCount = original.LiveBytesCount;
                newInstancesCount = original.NewLiveInstancesCount;
                newBytesCount = original.NewLiveBytesCount;
            }
        }

        /// <summary>
        /// Names the groups this instance actually stores. The constructors here test a source's
        /// Flags in the same way to decide what they can copy.
        /// </summary>
        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.LiveInstances;
            }
        }

        public override int LiveInstancesCount
        {
            get
            {
                return liveInstancesCount;
            }
        }

        public override long LiveBytesCount
        {
            get
            {
                return liveBytesCount;
            }
        }

        public override int NewLiveInstancesCount
        {
            get
            {
                return newInstancesCount;
            }
        }

        public override long NewLiveBytesCount
        {
            get
            {
                return newBytesCount;
            }
        }

        /// <summary>
        /// An instance counts as live only if its state has Reachable, and New adds to the new
        /// counts only for those reachable instances. For example, Reachable|New with size 24
        /// raises the live counts to 1 and 24 bytes and the new counts to 1 and 24 bytes, while New
        /// without Reachable changes nothing here.
        /// </summary>
        protected override void AddInstanceCore(InstanceState state, long size)
        {
            if ((state & InstanceState.Reachable) != 0)
            {
                liveInstancesCount++;
                liveBytesCount += size;

                if ((state & InstanceState.New) != 0)
                {
                    newInstancesCount++;
                    newBytesCount += size;
                }
            }
        }

        /// <summary>
        /// The flags argument, not original.Flags, decides whether the live group is summed, so the
        /// caller chooses which groups are merged.
        /// </summary>
        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            if ((flags & ComparedTypeInfoFlags.LiveInstances) != 0)
            {
                liveInstancesCount += original.LiveInstancesCount;
                liveBytesCount += original.LiveBytesCount;
                newInstancesCount += original.NewLiveInstancesCount;
                newBytesCount += original.NewLiveBytesCount;
            }
        }
    }

    /// <summary>
    /// Adds unreachable, disposed and memory-leak counts on top of the live counts, with byte
    /// totals kept only for unreachable instances.
    /// </summary>
    class ComparisonInfoWithUnreachable : ComparisonInfoBasic
    {
        private int unreachableInstancesCount;
        private long unreachableBytesCount;
        private int disposedInstancesCount;
        private int memoryLeakInstancesCount;

        internal ComparisonInfoWithUnreachable(CompactComparedInfo original)
            : base(original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.Unreachable) != 0)
            {
                unreachableInstancesCount = original.UnreachableInstancesCount;
                unreachableBytesCount = original.UnreachableBytesCount;
                disposedInstancesCount = original.DisposedInstancesCount;
                memoryLeakInstancesCount = original.MemoryLeakInstancesCount;
            }
        }

        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.LiveInstances | ComparedTypeInfoFlags.Unreachable;
            }
        }

        public override int DisposedInstancesCount
        {
            get
            {
                return disposedInstancesCount;
            }
        }

        public override int MemoryLeakInstancesCount
        {
            get
            {
                return memoryLeakInstancesCount;
            }
        }

        public override int UnreachableInstancesCount
        {
            get
            {
                return unreachableInstancesCount;
            }
        }

        public override long UnreachableBytesCount
        {
            get
            {
                return unreachableBytesCount;
            }
        }


        /// <summary>
        /// The base method does the live counting first. After that, a reachable instance may add
        /// to the disposed count and the leak count, and both can rise for one instance, while any
        /// instance without Reachable goes to the unreachable counts instead. For example, Disposed
        /// with size 40 and no Reachable adds 1 and 40 bytes to the unreachable totals and nothing
        /// to disposed.
        /// </summary>
        protected override void AddInstanceCore(InstanceState state, long size)
        {
            base.AddInstanceCore(state, size);

            if ((state & InstanceState.Reachable) != 0)
            {
                if ((state & InstanceState.Disposed) != 0)
                    disposedInstancesCount++;
                if ((state & InstanceState.MemoryLeak) != 0)
                    memoryLeakInstancesCount++;

            }
            else
            {
                unreachableInstancesCount++;
                unreachableBytesCount += size;
            }
        }

        /// <summary>
        /// The live group is merged by the base when flags include LiveInstances, and this group
        /// needs the Unreachable bit.
        /// </summary>
        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            base.Add(original, flags);
            if ((flags & ComparedTypeInfoFlags.Unreachable) != 0)
            {
                unreachableInstancesCount += original.UnreachableInstancesCount;
                unreachableBytesCount += original.UnreachableBytesCount;
                disposedInstancesCount += original.DisposedInstancesCount;
                memoryLeakInstancesCount += original.MemoryLeakInstancesCount;
            }
        }
    }

    /// <summary>
    /// Adds collected counts. No AddInstanceCore is overridden, so live counting comes unchanged
    /// from ComparisonInfoBasic, and collected instances arrive separately through
    /// AddCollectedInstanceCore.
    /// </summary>
    class ComparisonInfoWithCollected : ComparisonInfoBasic
    {
        private int collectedInstancesCount;
        private long collectedBytesCount;

        internal ComparisonInfoWithCollected(CompactComparedInfo original)
            : base(original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.Collected) != 0)
            {
                collectedInstancesCount = original.CollectedInstancesCount;
                collectedBytesCount = original.CollectedBytesCount;
            }
        }

        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.LiveInstances | ComparedTypeInfoFlags.Collected;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return collectedInstancesCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return collectedBytesCount;
            }
        }

        /// <summary>
        /// Each call records exactly one collected instance and its size, with no check of
        /// reachability.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            collectedInstancesCount++;
            collectedBytesCount += size;
        }

        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            base.Add(original, flags);
            if ((flags & ComparedTypeInfoFlags.Collected) != 0)
            {
                collectedInstancesCount += original.CollectedInstancesCount;
                collectedBytesCount += original.CollectedBytesCount;
            }
        }
    }

    /// <summary>
    /// Holds allocation counts only. It derives directly from CompactComparedInfo, so it keeps no
    /// live counts, and its Flags report Allocated alone.
    /// </summary>
    class ComparisonInfoWithAllocCount : CompactComparedInfo
    {
        private int allocatedInstancesCount;
        private long allocatedBytesCount;

        internal ComparisonInfoWithAllocCount(CompactComparedInfo original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.Allocated) != 0)
            {
                allocatedInstancesCount = original.AllocatedInstancesCount;
                allocatedBytesCount = original.AllocatedBytesCount;
            }
        }

        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.Allocated;
            }
        }

        public override int AllocatedInstancesCount
        {
            get
            {
                return allocatedInstancesCount;
            }
        }

        public override long AllocatedBytesCount
        {
            get
            {
                return allocatedBytesCount;
            }
        }


        /// <summary>
        /// Takes batches rather than single instances: for example, (3, 96) adds three instances
        /// and 96 bytes.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            allocatedInstancesCount += nAllocatedInstances;
            allocatedBytesCount += nAllocatedBytes;
        }

        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            if ((flags & ComparedTypeInfoFlags.Allocated) != 0)
            {
                allocatedInstancesCount += original.AllocatedInstancesCount;
                allocatedBytesCount += original.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Extends the allocation counts with undisposed and finalized totals and their deltas. The
    /// plain allocated counts still arrive through the inherited two-argument
    /// AddAllocatedInstancesCore.
    /// </summary>
    class ComparisonInfoAdvancedAllocCount : ComparisonInfoWithAllocCount
    {
        private int undisposedInstancesCount;
        private int deltaUndisposedInstanceCount;
        private int finalizedInstanceCount;
        private int deltaFinalizedInstanestCount;

        internal ComparisonInfoAdvancedAllocCount(CompactComparedInfo original) :
            base(original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.AllocatedAdvanced) != 0)
            {
                undisposedInstancesCount = original.UndisposedInstancesCount;
                deltaUndisposedInstanceCount = original.DeltaUndisposedInstancesCount;
                finalizedInstanceCount = original.FinalizedInstancesCount;
                deltaFinalizedInstanestCount = original.DeltaFinalizedInstancesCount;
            }
        }

        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.AllocatedAdvanced | ComparedTypeInfoFlags.Allocated;
            }
        }

        public override int UndisposedInstancesCount
        {
            get
            {
                return undisposedInstancesCount;
            }
        }

        public override int DeltaUndisposedInstancesCount
        {
            get
            {
                return deltaUndisposedInstanceCount;
            }
        }

        public override int FinalizedInstancesCount
        {
            get
            {
                return finalizedInstanceCount;
            }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get
            {
                return deltaFinalizedInstanestCount;
            }
        }

        /// <summary>
        /// This four-argument overload is fed separately from the two-argument one. Every value is
        /// added exactly as given, so a negative delta lowers the running delta total.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances, int nFinalizedInstances, int nDeltaFinalizedInstances)
        {
            undisposedInstancesCount += nUndisposedInstances;
            deltaUndisposedInstanceCount += nDeltaUndisposedInstances;
            finalizedInstanceCount += nFinalizedInstances;
            deltaFinalizedInstanestCount += nDeltaFinalizedInstances;
        }

        /// <summary>
        /// The base call merges the allocated group when flags carry Allocated, and the advanced
        /// group additionally needs AllocatedAdvanced in flags.
        /// </summary>
        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            base.Add(original, flags);

            if ((flags & ComparedTypeInfoFlags.AllocatedAdvanced) != 0)
            {
                undisposedInstancesCount += original.UndisposedInstancesCount;
                deltaUndisposedInstanceCount += original.DeltaUndisposedInstancesCount;
                finalizedInstanceCount += original.FinalizedInstancesCount;
                deltaFinalizedInstanestCount += original.DeltaFinalizedInstancesCount;
            }
        }
    }

    /// <summary>
    /// Combines live counts with allocation counts. It derives from ComparisonInfoBasic, so it
    /// keeps its own allocation fields rather than inheriting those of
    /// ComparisonInfoWithAllocCount.
    /// </summary>
    class ComparisonInfoBasicWithAlloc : ComparisonInfoBasic
    {
        private int allocatedInstancesCount;
        private long allocatedBytesCount;

        /// <summary>
        /// Each group is copied independently of the other. A ComparisonInfoWithAllocCount source
        /// yields allocations only, and a ComparisonInfoBasic source yields live counts only.
        /// </summary>
        internal ComparisonInfoBasicWithAlloc(CompactComparedInfo original) :
            base(original)
        {
            if ((original.Flags & ComparedTypeInfoFlags.Allocated) != 0)
            {
                allocatedInstancesCount = original.AllocatedInstancesCount;
                allocatedBytesCount = original.AllocatedBytesCount;
            }
        }

        internal override ComparedTypeInfoFlags Flags
        {
            get
            {
                return ComparedTypeInfoFlags.LiveInstances | ComparedTypeInfoFlags.Allocated;
            }
        }

        public override int AllocatedInstancesCount
        {
            get
            {
                return allocatedInstancesCount;
            }
        }

        public override long AllocatedBytesCount
        {
            get
            {
                return allocatedBytesCount;
            }
        }

        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            allocatedInstancesCount += nAllocatedInstances;
            allocatedBytesCount += nAllocatedBytes;
        }

        internal override void Add(CompactComparedInfo original, ComparedTypeInfoFlags flags)
        {
            base.Add(original, flags);
            if ((flags & ComparedTypeInfoFlags.Allocated) != 0)
            {
                allocatedInstancesCount += original.AllocatedInstancesCount;
                allocatedBytesCount += original.AllocatedBytesCount;
            }
        }
    }
}
