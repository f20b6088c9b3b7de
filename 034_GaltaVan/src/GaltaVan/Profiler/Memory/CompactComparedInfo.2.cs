/*
 * Accumulates per-group memory counters in holders that each store only the RES groups named by
 * their SubInfos: Live, Unreachable, Collected, Allocs, Generation and Unmanaged, in various
 * combinations. The classes stack by inheritance. A derived holder calls its base constructor and
 * base AppendInfo first, then handles the one or two groups it adds. A constructor takes another
 * CompactComparedInfo and copies a group only when that source's SubInfos contains the group's
 * flag, so building one holder from another carries over every group both share and leaves the
 * rest at zero. The Add*Core overrides grow counters event by event. AppendInfo sums another
 * holder's groups, gated by the flags the caller passes rather than by the source's own SubInfos.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Root of the chain that reports RES.Live: every class here whose SubInfos includes Live
    /// derives from it, directly or through another holder.
    /// </summary>
    internal class BinaryReaderCompactComparedInfo : CompactComparedInfo
    {
        /// <summary>
        /// The new-live counters are a subset of the live ones when filled only through
        /// AddInstanceCore, because they are bumped only inside its Reachable branch.
        /// </summary>
        private int liveInstancesCount, newLiveInstancesCount;

        private long liveBytesCount, newLiveBytesCount;

        /// <summary>
        /// Live counters are copied only when old reports RES.Live; otherwise they keep their zero
        /// defaults, e.g. a holder built from an Allocs-only source starts with no live instances.
        /// </summary>
        internal BinaryReaderCompactComparedInfo(CompactComparedInfo old)
        {
            var subInfos = old.SubInfos;
            if ((subInfos & RES.Live) != 0)
            {
                this.liveInstancesCount = old.LiveInstancesCount;
                this.liveBytesCount = old.LiveBytesCount;
                this.newLiveInstancesCount = old.NewLiveInstancesCount;
                this.newLiveBytesCount = old.NewLiveBytesCount;
            }
        }

        /// <summary>
        /// Derived holders override this to add their own flags, and the constructors and
        /// AppendInfo of other holders test these flags to decide which getters to read.
        /// </summary>
        internal override RES SubInfos
        {
            get
            {
                return RES.Live;
            }
        }

        public override int LiveInstancesCount
        {
            get
            {
                return this.liveInstancesCount;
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
                return this.newLiveInstancesCount;
            }
        }

        public override long NewLiveBytesCount
        {
            get
            {
                return this.newLiveBytesCount;
            }
        }

        /// <summary>
        /// Instances without the Reachable flag are ignored here even if New is set. Example:
        /// Reachable|New with size 64 adds 1 and 64 to both the live and the new-live totals, while
        /// Reachable alone adds only to the live totals.
        /// </summary>
        protected override void AddInstanceCore(InstanceState state, long size)
        {
            if ((state & InstanceState.Reachable) != 0)
            {
                ++this.liveInstancesCount;
                this.liveBytesCount += size;

                if ((state & InstanceState.New) != 0)
                {
                    ++this.newLiveInstancesCount;
                    this.newLiveBytesCount += size;
                }
            }
        }

        /// <summary>
        /// The caller chooses which groups to merge through nextSubInfos. Each call adds rather
        /// than replaces, so appending the same source twice doubles its live counts.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            if ((nextSubInfos & RES.Live) != 0)
            {
                this.liveInstancesCount += old.LiveInstancesCount;
                this.liveBytesCount += old.LiveBytesCount;
                this.newLiveInstancesCount += old.NewLiveInstancesCount;
                this.newLiveBytesCount += old.NewLiveBytesCount;
            }
        }
    }

    /// <summary>
    /// Adds the Unreachable group, which here bundles the unreachable totals with the disposed and
    /// memory-leak counts of reachable instances.
    /// </summary>
    internal class DisposedBinaryReaderCompactComparedInfo : BinaryReaderCompactComparedInfo
    {
        private int disposedInstancesCount, memoryLeakInstancesCount;

        private int unreachableInstancesCount;

        private long unreachableBytesCount;

        /// <summary>
        /// The base copies Live first. Disposed and memory-leak counts travel under the Unreachable
        /// flag together with the unreachable totals, so a source without that flag leaves all four
        /// at zero.
        /// </summary>
        internal DisposedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Unreachable) != 0)
            {
                this.unreachableInstancesCount = old.UnreachableInstancesCount;
                this.unreachableBytesCount = old.UnreachableBytesCount;
                this.disposedInstancesCount = old.DisposedInstancesCount;
                this.memoryLeakInstancesCount = old.MemoryLeakInstancesCount;
            }
        }

        /// <summary>
        /// Live comes from the base chain; Unreachable covers all four fields declared in this
        /// class.
        /// </summary>
        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Unreachable;
            }
        }

        public override int DisposedInstancesCount
        {
            get
            {
                return this.disposedInstancesCount;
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
                return this.unreachableInstancesCount;
            }
        }

        public override long UnreachableBytesCount
        {
            get
            {
                return this.unreachableBytesCount;
            }
        }

        /// <summary>
        /// Each instance takes exactly one branch. A reachable instance is counted as live by the
        /// base and may also count as disposed, leaked or both; an unreachable one only adds to the
        /// unreachable totals. Example: Reachable|Disposed|MemoryLeak with size 32 gives live +1
        /// and +32, disposed +1 and leak +1; a state without Reachable and size 32 gives
        /// unreachable +1 and +32 and nothing else.
        /// </summary>
        protected override void AddInstanceCore(InstanceState state, long size)
        {
            base.AddInstanceCore(state, size);
            if ((state & InstanceState.Reachable) != 0)
            {
                if ((state & InstanceState.Disposed) != 0)
                {
                    ++this.disposedInstancesCount;
                }

                if ((state & InstanceState.MemoryLeak) != 0)
                {
                    ++this.memoryLeakInstancesCount;
                }
            }
            else
            {
                ++this.unreachableInstancesCount;
                this.unreachableBytesCount += size;
            }
        }

        /// <summary>
        /// The base call merges Live. The Unreachable flag then also carries the disposed and leak
        /// counts, matching the grouping used by the constructor.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Unreachable) != 0)
            {
                this.unreachableInstancesCount += old.UnreachableInstancesCount;
                this.unreachableBytesCount += old.UnreachableBytesCount;
                this.disposedInstancesCount += old.DisposedInstancesCount;
                this.memoryLeakInstancesCount += old.MemoryLeakInstancesCount;
            }
        }
    }

    /// <summary>
    /// Adds the Collected group to Live. Collected instances arrive through
    /// AddCollectedInstanceCore with a size only and no state flags, so they never touch the live
    /// counters.
    /// </summary>
    internal class CollectedBinaryReaderCompactComparedInfo : BinaryReaderCompactComparedInfo
    {
        private int collectedInstancesCount;

        private long collectedBytesCount;

        /// <summary>
        /// Live is copied by the base; the collected pair is copied only when old reports
        /// RES.Collected.
        /// </summary>
        internal CollectedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount = old.CollectedInstancesCount;
                this.collectedBytesCount = old.CollectedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Collected;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return this.collectedInstancesCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return this.collectedBytesCount;
            }
        }

        /// <summary>
        /// Each call counts one collected instance; e.g. calls with sizes 16 and 48 leave 2
        /// instances and 64 bytes.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            ++this.collectedInstancesCount;
            this.collectedBytesCount += size;
        }

        /// <summary>
        /// Collected counts are merged after the base merges Live, each under its own flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount += old.CollectedInstancesCount;
                this.collectedBytesCount += old.CollectedBytesCount;
            }
        }
    }

    /// <summary>
    /// Allocs-only holder derived directly from CompactComparedInfo. It has no live counters, and
    /// its AppendInfo has no base call to chain.
    /// </summary>
    internal class AllocsBinaryReaderCompactComparedInfo : CompactComparedInfo
    {
        private int allocatedInstancesCount;
        private long allocBytes;

        /// <summary>
        /// Allocation totals start at zero unless old reports RES.Allocs.
        /// </summary>
        internal AllocsBinaryReaderCompactComparedInfo(CompactComparedInfo old)
        {
            if ((old.SubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount = old.AllocatedInstancesCount;
                this.allocBytes = old.AllocatedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Allocs;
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
                return allocBytes;
            }
        }

        /// <summary>
        /// Adds batch totals rather than a single instance; e.g. (3, 120) followed by (2, 80)
        /// leaves 5 instances and 200 bytes.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            this.allocatedInstancesCount += nAllocatedInstances;
            this.allocBytes += nAllocatedBytes;
        }

        /// <summary>
        /// Only the Allocs flag matters here, because this holder stores no other group.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            if ((nextSubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount += old.AllocatedInstancesCount;
                this.allocBytes += old.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Live plus Allocs. The allocation fields repeat those of
    /// AllocsBinaryReaderCompactComparedInfo because this class sits on the Live chain instead of
    /// the Allocs one.
    /// </summary>
    internal class LivedBinaryReaderCompactComparedInfo : BinaryReaderCompactComparedInfo
    {
        private int allocatedInstancesCount;

        private long allocBytes;

        /// <summary>
        /// The base copies Live, then the allocation pair is copied only when old reports
        /// RES.Allocs.
        /// </summary>
        internal LivedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount = old.AllocatedInstancesCount;
                this.allocBytes = old.AllocatedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Allocs;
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
                return allocBytes;
            }
        }

        /// <summary>
        /// Batch totals are summed, as in the Allocs-only holder.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            this.allocatedInstancesCount += nAllocatedInstances;
            this.allocBytes += nAllocatedBytes;
        }

        /// <summary>
        /// Live is merged by the base, then Allocs under its own flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount += old.AllocatedInstancesCount;
                this.allocBytes += old.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Live, Collected and Allocs: it inherits live and collected storage and adds its own
    /// allocation fields.
    /// </summary>
    internal class AllocsCollectedBinaryReaderCompactComparedInfo : CollectedBinaryReaderCompactComparedInfo
    {
        private int allocatedInstancesCount;

        private long allocBytes;

        /// <summary>
        /// Base constructors copy Live and then Collected; this step adds Allocs when old reports
        /// it.
        /// </summary>
        internal AllocsCollectedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            RES subInfos = old.SubInfos;
            if ((subInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount = old.AllocatedInstancesCount;
                this.allocBytes = old.AllocatedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Collected | RES.Allocs;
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
                return allocBytes;
            }
        }

        /// <summary>
        /// Batch allocation totals are summed independently of the collected counts maintained by
        /// the base.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            this.allocatedInstancesCount += nAllocatedInstances;
            this.allocBytes += nAllocatedBytes;
        }

        /// <summary>
        /// The base chain merges Live and Collected before this adds Allocs, each gated separately
        /// by nextSubInfos.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount += old.AllocatedInstancesCount;
                this.allocBytes += old.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Allocs plus per-generation allocation counts, with no Live group, since it extends the
    /// Allocs-only holder.
    /// </summary>
    internal class GenerationAllocsBinaryReaderCompactComparedInfo : AllocsBinaryReaderCompactComparedInfo
    {
        private int gen0AllocsCount, gen1AllocsCount, gen2AllocsCount, largeAllocsCount;

        /// <summary>
        /// The base copies Allocs; the four generation counters are copied only when old reports
        /// RES.Generation.
        /// </summary>
        internal GenerationAllocsBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount = old.Gen0AllocsCount;
                this.gen1AllocsCount = old.Gen1AllocsCount;
                this.gen2AllocsCount = old.Gen2AllocsCount;
                this.largeAllocsCount = old.LargeAllocsCount;
            }
        }

        /// <summary>
        /// Allocs from the base, Generation from the fields declared here.
        /// </summary>
        internal override RES SubInfos
        {
            get
            {
                return RES.Allocs | RES.Generation;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return gen0AllocsCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return gen1AllocsCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return gen2AllocsCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return largeAllocsCount;
            }
        }

        /// <summary>
        /// Batch form of the generation counters: each argument is added to its own bucket, so (2,
        /// 0, 1, 0) adds two gen-0 and one gen-2 allocations.
        /// </summary>
        protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
        {
            this.gen0AllocsCount += nGen0;
            this.gen1AllocsCount += nGen1;
            this.gen2AllocsCount += nGen2;
            this.largeAllocsCount += nLarge;
        }

        /// <summary>
        /// Single-instance form. Generation 3 is counted as large, and any value outside 0 to 3,
        /// e.g. -1 or 4, throws ArgumentException before any counter changes.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    ++this.gen0AllocsCount;
                    break;
                case 1:
                    ++this.gen1AllocsCount;
                    break;
                case 2:
                    ++this.gen2AllocsCount;
                    break;
                case 3:
                    ++this.largeAllocsCount;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
            }
        }

        /// <summary>
        /// Allocs is merged by the base, then the four generation buckets under the Generation
        /// flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount += old.Gen0AllocsCount;
                this.gen1AllocsCount += old.Gen1AllocsCount;
                this.gen2AllocsCount += old.Gen2AllocsCount;
                this.largeAllocsCount += old.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// Live plus Generation. The generation fields repeat those of the Allocs-based generation
    /// holder because this class sits on the Live chain.
    /// </summary>
    internal class GenerationBinaryReaderCompactComparedInfo : BinaryReaderCompactComparedInfo
    {
        private int gen0AllocsCount, gen1AllocsCount, gen2AllocsCount, largeAllocsCount;

        /// <summary>
        /// The base copies Live; generation buckets are copied only when old reports
        /// RES.Generation.
        /// </summary>
        internal GenerationBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount = old.Gen0AllocsCount;
                this.gen1AllocsCount = old.Gen1AllocsCount;
                this.gen2AllocsCount = old.Gen2AllocsCount;
                this.largeAllocsCount = old.LargeAllocsCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Generation;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return gen0AllocsCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return gen1AllocsCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return gen2AllocsCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return largeAllocsCount;
            }
        }

        /// <summary>
        /// Each argument goes to its own bucket, as in the Allocs-based generation holder.
        /// </summary>
        protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
        {
            this.gen0AllocsCount += nGen0;
            this.gen1AllocsCount += nGen1;
            this.gen2AllocsCount += nGen2;
            this.largeAllocsCount += nLarge;
        }

        /// <summary>
        /// Same mapping: 3 means large, and anything outside 0 to 3 throws without changing counts.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    ++this.gen0AllocsCount;
                    break;
                case 1:
                    ++this.gen1AllocsCount;
                    break;
                case 2:
                    ++this.gen2AllocsCount;
                    break;
                case 3:
                    ++this.largeAllocsCount;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
            }
        }

        /// <summary>
        /// Live is merged by the base, then the generation buckets under their flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount += old.Gen0AllocsCount;
                this.gen1AllocsCount += old.Gen1AllocsCount;
                this.gen2AllocsCount += old.Gen2AllocsCount;
                this.largeAllocsCount += old.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// Live, Generation and Collected: it adds collected storage on top of the Live-based
    /// generation holder.
    /// </summary>
    internal class GenerationCollectedBinaryReaderCompactComparedInfo : GenerationBinaryReaderCompactComparedInfo
    {
        private int collectedInstancesCount;

        private long collectedBytesCount;

        /// <summary>
        /// Base constructors copy Live and Generation; collected totals follow only when old
        /// reports RES.Collected.
        /// </summary>
        internal GenerationCollectedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount = old.CollectedInstancesCount;
                this.collectedBytesCount = old.CollectedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Collected | RES.Generation;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return this.collectedInstancesCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return this.collectedBytesCount;
            }
        }

        /// <summary>
        /// Each call counts one collected instance and its size.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            ++this.collectedInstancesCount;
            this.collectedBytesCount += size;
        }

        /// <summary>
        /// The base chain merges Live and Generation, then this adds Collected, each gated by
        /// nextSubInfos.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount += old.CollectedInstancesCount;
                this.collectedBytesCount += old.CollectedBytesCount;
            }
        }
    }

    /// <summary>
    /// Live, Generation and Allocs: it adds its own allocation fields to the Live-based generation
    /// holder.
    /// </summary>
    internal class LivedGenerationBinaryReaderCompactComparedInfo : GenerationBinaryReaderCompactComparedInfo
    {
        private int allocatedInstancesCount;

        private long allocBytes;

        /// <summary>
        /// Allocation totals are copied only when old reports RES.Allocs, after the base copies
        /// Live and Generation.
        /// </summary>
        internal LivedGenerationBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount = old.AllocatedInstancesCount;
                this.allocBytes = old.AllocatedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Live | RES.Allocs | RES.Generation;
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
                return allocBytes;
            }
        }

        /// <summary>
        /// Batch allocation totals are summed as in the other Allocs holders.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            this.allocatedInstancesCount += nAllocatedInstances;
            this.allocBytes += nAllocatedBytes;
        }

        /// <summary>
        /// The base merges Live and Generation first, then Allocs under its own flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount += old.AllocatedInstancesCount;
                this.allocBytes += old.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Allocs plus the Unmanaged group of undisposed and finalized counts and their delta values.
    /// </summary>
    internal class UnmanagedBinaryReaderCompactComparedInfo : AllocsBinaryReaderCompactComparedInfo
    {
        private int undisposedInstancesCount;

        private int deltaUndisposedInstancesCount, finalizedInstancesCount, deltaFinalizedInstancesCount;

        /// <summary>
        /// The base copies Allocs; the four unmanaged counters are copied only when old reports
        /// RES.Unmanaged.
        /// </summary>
        internal UnmanagedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Unmanaged) != 0)
            {
                this.undisposedInstancesCount = old.UndisposedInstancesCount;
                this.deltaUndisposedInstancesCount = old.DeltaUndisposedInstancesCount;
                this.finalizedInstancesCount = old.FinalizedInstancesCount;
                this.deltaFinalizedInstancesCount = old.DeltaFinalizedInstancesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Allocs | RES.Unmanaged;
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
                return deltaUndisposedInstancesCount;
            }
        }

        public override int FinalizedInstancesCount
        {
            get
            {
                return finalizedInstancesCount;
            }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get
            {
                return deltaFinalizedInstancesCount;
            }
        }

        /// <summary>
        /// This four-int overload is separate from the inherited (int, long) overload, which still
        /// feeds the allocation totals. Deltas are summed like the totals, so deltas of 3 and -1
        /// accumulate to 2.
        /// </summary>
        protected override void AddAllocatedInstancesCore(
            int nUndisposedInstances,
            int nDeltaUndisposedInstances,
            int nFinalizedInstances,
            int nDeltaFinalizedInstances)
        {
            this.undisposedInstancesCount += nUndisposedInstances;
            this.deltaUndisposedInstancesCount += nDeltaUndisposedInstances;
            this.finalizedInstancesCount += nFinalizedInstances;
            this.deltaFinalizedInstancesCount += nDeltaFinalizedInstances;
        }

        /// <summary>
        /// Allocs is merged by the base, then the unmanaged counters under the Unmanaged flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Unmanaged) != 0)
            {
                this.undisposedInstancesCount += old.UndisposedInstancesCount;
                this.deltaUndisposedInstancesCount += old.DeltaUndisposedInstancesCount;
                this.finalizedInstancesCount += old.FinalizedInstancesCount;
                this.deltaFinalizedInstancesCount += old.DeltaFinalizedInstancesCount;
            }
        }
    }

    /// <summary>
    /// Combines the Disposed chain (Live and Unreachable) with Allocs and Unmanaged. With single
    /// inheritance it cannot also derive from the Allocs or Unmanaged holders, so it stores both
    /// extra groups itself.
    /// </summary>
    internal class UnmanagedLivedDisposedBinaryReaderCompactComparedInfo : DisposedBinaryReaderCompactComparedInfo
    {
        private int allocatedInstancesCount;

        private long allocBytes;

        private int undisposedInstancesCount;

        private int deltaUndisposedInstancesCount, finalizedInstancesCount, deltaFinalizedInstancesCount;

        /// <summary>
        /// Allocs and Unmanaged are copied independently, so a source reporting only one of them
        /// fills just that group.
        /// </summary>
        internal UnmanagedLivedDisposedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            RES subInfos = old.SubInfos;
            if ((subInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount = old.AllocatedInstancesCount;
                this.allocBytes = old.AllocatedBytesCount;
            }

            if ((subInfos & RES.Unmanaged) != 0)
            {
                this.undisposedInstancesCount = old.UndisposedInstancesCount;
                this.deltaUndisposedInstancesCount = old.DeltaUndisposedInstancesCount;
                this.finalizedInstancesCount = old.FinalizedInstancesCount;
                this.deltaFinalizedInstancesCount = old.DeltaFinalizedInstancesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Unmanaged | RES.Allocs | RES.Live | RES.Unreachable;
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
                return allocBytes;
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
                return deltaUndisposedInstancesCount;
            }
        }

        public override int FinalizedInstancesCount
        {
            get
            {
                return finalizedInstancesCount;
            }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get
            {
                return deltaFinalizedInstancesCount;
            }
        }

        /// <summary>
        /// Overload for the allocation totals; the four-int overload below feeds the unmanaged
        /// counters instead.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            this.allocatedInstancesCount += nAllocatedInstances;
            this.allocBytes += nAllocatedBytes;
        }

        /// <summary>
        /// Each argument is added to its own counter, with deltas summed like the totals.
        /// </summary>
        protected override void AddAllocatedInstancesCore(
            int nUndisposedInstances,
            int nDeltaUndisposedInstances,
            int nFinalizedInstances,
            int nDeltaFinalizedInstances)
        {
            this.undisposedInstancesCount += nUndisposedInstances;
            this.deltaUndisposedInstancesCount += nDeltaUndisposedInstances;
            this.finalizedInstancesCount += nFinalizedInstances;
            this.deltaFinalizedInstancesCount += nDeltaFinalizedInstances;
        }

        /// <summary>
        /// The base chain merges Live and Unreachable, and then Allocs and Unmanaged are each
        /// merged under their own flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Allocs) != 0)
            {
                this.allocatedInstancesCount += old.AllocatedInstancesCount;
                this.allocBytes += old.AllocatedBytesCount;
            }

            if ((nextSubInfos & RES.Unmanaged) != 0)
            {
                this.undisposedInstancesCount += old.UndisposedInstancesCount;
                this.deltaUndisposedInstancesCount += old.DeltaUndisposedInstancesCount;
                this.finalizedInstancesCount += old.FinalizedInstancesCount;
                this.deltaFinalizedInstancesCount += old.DeltaFinalizedInstancesCount;
            }
        }
    }

    /// <summary>
    /// Adds per-generation allocation counts to the holder above, giving Unmanaged, Allocs, Live,
    /// Unreachable and Generation.
    /// </summary>
    internal class UnmanagedLivedGenerationDisposedBinaryReaderCompactComparedInfo
        : UnmanagedLivedDisposedBinaryReaderCompactComparedInfo
    {
        private int gen0AllocsCount, gen1AllocsCount, gen2AllocsCount, largeAllocsCount;

        /// <summary>
        /// All base groups are copied first; the generation buckets follow only when old reports
        /// RES.Generation.
        /// </summary>
        internal UnmanagedLivedGenerationDisposedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount = old.Gen0AllocsCount;
                this.gen1AllocsCount = old.Gen1AllocsCount;
                this.gen2AllocsCount = old.Gen2AllocsCount;
                this.largeAllocsCount = old.LargeAllocsCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Unmanaged | RES.Allocs | RES.Live | RES.Generation | RES.Unreachable;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return gen0AllocsCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return gen1AllocsCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return gen2AllocsCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return largeAllocsCount;
            }
        }

        /// <summary>
        /// Each argument is added to its own generation bucket.
        /// </summary>
        protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
        {
            this.gen0AllocsCount += nGen0;
            this.gen1AllocsCount += nGen1;
            this.gen2AllocsCount += nGen2;
            this.largeAllocsCount += nLarge;
        }

        /// <summary>
        /// Same mapping as the other generation holders: 3 means large, and anything outside 0 to 3
        /// throws before any change.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    ++this.gen0AllocsCount;
                    break;
                case 1:
                    ++this.gen1AllocsCount;
                    break;
                case 2:
                    ++this.gen2AllocsCount;
                    break;
                case 3:
                    ++this.largeAllocsCount;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
            }
        }

        /// <summary>
        /// Earlier groups are merged down the base chain, then the generation buckets under their
        /// flag.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Generation) != 0)
            {
                this.gen0AllocsCount += old.Gen0AllocsCount;
                this.gen1AllocsCount += old.Gen1AllocsCount;
                this.gen2AllocsCount += old.Gen2AllocsCount;
                this.largeAllocsCount += old.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// The most complete holder, adding Collected so that SubInfos reports all six groups.
    /// </summary>
    internal class UnmanagedLivedGenerationCollectedDisposedBinaryReaderCompactComparedInfo
        : UnmanagedLivedGenerationDisposedBinaryReaderCompactComparedInfo
    {
        private int collectedInstancesCount;

        private long collectedBytesCount;

        /// <summary>
        /// Collected totals are copied last, and only when old reports RES.Collected.
        /// </summary>
        internal UnmanagedLivedGenerationCollectedDisposedBinaryReaderCompactComparedInfo(CompactComparedInfo old)
            : base(old)
        {
            if ((old.SubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount = old.CollectedInstancesCount;
                this.collectedBytesCount = old.CollectedBytesCount;
            }
        }

        internal override RES SubInfos
        {
            get
            {
                return RES.Unmanaged | RES.Allocs | RES.Live | RES.Generation | RES.Collected | RES.Unreachable;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return this.collectedInstancesCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return this.collectedBytesCount;
            }
        }

        /// <summary>
        /// Each call counts one collected instance and its size, independently of the live and
        /// unreachable counters.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            ++this.collectedInstancesCount;
            this.collectedBytesCount += size;
        }

        /// <summary>
        /// Every other group is merged through the base chain before the collected totals.
        /// </summary>
        internal override void AppendInfo(CompactComparedInfo old, RES nextSubInfos)
        {
            base.AppendInfo(old, nextSubInfos);
            if ((nextSubInfos & RES.Collected) != 0)
            {
                this.collectedInstancesCount += old.CollectedInstancesCount;
                this.collectedBytesCount += old.CollectedBytesCount;
            }
        }
    }
}
