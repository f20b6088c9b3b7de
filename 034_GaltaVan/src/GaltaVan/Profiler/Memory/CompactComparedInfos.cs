/*
 * Defines compact statistic records, each storing counters for one fixed combination of profiler
 * categories. Each subclass adds one counter group to its base type: allocation totals, undisposed
 * and finalized counts, per-generation counts, or collected totals. Each constructor seeds its
 * group from a CompactComparedInfo only when the source's Options carry the matching flag, so an
 * absent group starts at zero. Add merges another info by calling base.Add first and then adding
 * each group whose flag is in optionsToAdd, while the protected Core overrides apply increments or
 * deltas directly.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Adds allocation totals, plus the undisposed and finalized counts with their deltas, to its
    /// base record.
    /// </summary>
    internal class BasicAllocStatsCompactComparedInfo : DisposeStatsCompactComparedInfo
    {
        /// <summary>
        /// Instance counts use int and the byte total uses long; every update is a plain addition
        /// with no range check.
        /// </summary>
        private int _allocatedInstanceCount;
        private long _allocatedBytesCount;
        private int _undisposedInstanceCount;
        private int _deltaUndisposedInstanceCount;
        private int _finalizedInstanceCount;
        private int _deltaFinalizedInstanceCount;

        internal BasicAllocStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            ProfilerOptions options = comparedInfo.Options;
            // The two groups are gated independently. A source with only AllocationStatistics
            // fills the two allocation fields and leaves the four undisposed and finalized fields
            // at zero.
            if ((options & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount = comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount = comparedInfo.AllocatedBytesCount;
            }
            if ((options & ProfilerOptions.BasicStatistics) != 0)
            {
                _undisposedInstanceCount = comparedInfo.UndisposedInstancesCount;
                _deltaUndisposedInstanceCount = comparedInfo.DeltaUndisposedInstancesCount;
                _finalizedInstanceCount = comparedInfo.FinalizedInstancesCount;
                _deltaFinalizedInstanceCount = comparedInfo.DeltaFinalizedInstancesCount;
            }
        }

        /// <summary>
        /// Reports a constant flag set naming the categories this type can hold, whatever the
        /// source info supplied.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.BasicStatistics
                    | ProfilerOptions.AllocationStatistics | ProfilerOptions.DisposeStatistics;
            }
        }

        public override int AllocatedInstancesCount
        {
            get
            {
                return _allocatedInstanceCount;
            }
        }

        public override long AllocatedBytesCount
        {
            get
            {
                return _allocatedBytesCount;
            }
        }

        public override int UndisposedInstancesCount
        {
            get
            {
                return _undisposedInstanceCount;
            }
        }

        public override int DeltaUndisposedInstancesCount
        {
            get
            {
                return _deltaUndisposedInstanceCount;
            }
        }

        public override int FinalizedInstancesCount
        {
            get
            {
                return _finalizedInstanceCount;
            }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get
            {
                return _deltaFinalizedInstanceCount;
            }
        }

        /// <summary>
        /// Adds a batch to both allocation totals; totals of 10 and 400 with arguments 3 and 72
        /// become 13 and 472.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            _allocatedInstanceCount += nAllocatedInstances;
            _allocatedBytesCount += nAllocatedBytes;
        }

        /// <summary>
        /// This overload shares the name of the allocation overload but updates the undisposed and
        /// finalized counts and their deltas. The four-int signature alone selects it over the
        /// int/long form.
        /// </summary>
        protected override void AddAllocatedInstancesCore(
            int nUndisposedInstances, int nDeltaUndisposedInstances,
            int nFinalizedInstances, int nDeltaFinalizedInstances)
        {
            _undisposedInstanceCount += nUndisposedInstances;
            _deltaUndisposedInstanceCount += nDeltaUndisposedInstances;
            _finalizedInstanceCount += nFinalizedInstances;
            _deltaFinalizedInstanceCount += nDeltaFinalizedInstances;
        }

        /// <summary>
        /// Merges comparedInfo after base.Add has run. Each group is added only when its flag is in
        /// optionsToAdd, so passing just BasicStatistics leaves the allocation totals unchanged.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);
            if ((optionsToAdd & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount += comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount += comparedInfo.AllocatedBytesCount;
            }

            if ((optionsToAdd & ProfilerOptions.BasicStatistics) != 0)
            {
                _undisposedInstanceCount += comparedInfo.UndisposedInstancesCount;
                _deltaUndisposedInstanceCount += comparedInfo.DeltaUndisposedInstancesCount;
                _finalizedInstanceCount += comparedInfo.FinalizedInstancesCount;
                _deltaFinalizedInstanceCount += comparedInfo.DeltaFinalizedInstancesCount;
            }
        }
    }

    /// <summary>
    /// Layers allocation totals onto CollectedStatsCompactComparedInfo, and its Options list
    /// CollectedStatistics alongside the allocation flags.
    /// </summary>
    internal class CollectedAllocStatsCompactComparedInfo : CollectedStatsCompactComparedInfo
    {
        /// <summary>
        /// Zero until seeded by the constructor or raised through Add and
        /// AddAllocatedInstancesCore.
        /// </summary>
        private int _allocatedInstanceCount;
        private long _allocatedBytesCount;

        internal CollectedAllocStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The allocation totals are copied only when the source's Options include
            // AllocationStatistics; otherwise both stay zero.
            if ((comparedInfo.Options & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount = comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount = comparedInfo.AllocatedBytesCount;
            }
        }

        /// <summary>
        /// The flag set for this type is fixed: instance, allocation and collected statistics.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.AllocationStatistics
                    | ProfilerOptions.CollectedStatistics;
            }
        }

        public override int AllocatedInstancesCount
        {
            get
            {
                return _allocatedInstanceCount;
            }
        }

        public override long AllocatedBytesCount
        {
            get
            {
                return _allocatedBytesCount;
            }
        }

        /// <summary>
        /// Adds deltas to both allocation totals with no bound check, so negative arguments lower
        /// them.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            _allocatedInstanceCount += nAllocatedInstances;
            _allocatedBytesCount += nAllocatedBytes;
        }

        /// <summary>
        /// Chains to base.Add before adding the allocation totals, so whatever the base merges
        /// happens first under the same optionsToAdd mask.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);
            if ((optionsToAdd & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount += comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount += comparedInfo.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Layers per-generation counters onto AllocStatsCompactComparedInfo: generations 0 to 2 plus a
    /// large-allocation counter.
    /// </summary>
    internal class AllocGenStatsCompactComparedInfo : AllocStatsCompactComparedInfo
    {
        /// <summary>
        /// Counters for generations 0, 1 and 2 and for large allocations; AddGenerationInstanceCore
        /// reaches the large counter with generation 3.
        /// </summary>
        private int _gen0AllocCount, _gen1AllocCount, _gen2AllocCount, _largeAllocCount;

        internal AllocGenStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The generation counters are seeded only when the source reports
            // GenerationStatistics.
            if ((comparedInfo.Options & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount = comparedInfo.Gen0AllocsCount;
                _gen1AllocCount = comparedInfo.Gen1AllocsCount;
                _gen2AllocCount = comparedInfo.Gen2AllocsCount;
                _largeAllocCount = comparedInfo.LargeAllocsCount;
            }
        }

        internal override ProfilerOptions Options
        {
            get
            {
                // This set includes InstanceStatistics, like the sibling records.
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.AllocationStatistics
                    | ProfilerOptions.GenerationStatistics;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return _gen0AllocCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return _gen1AllocCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return _gen2AllocCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return _largeAllocCount;
            }
        }

        /// <summary>
        /// Adds a delta to each of the four counters at once; passing (1, 0, 0, 2) raises gen 0 by
        /// one and the large count by two.
        /// </summary>
        protected override void AddGenAllocsCore(
            int nGen0, int nGen1, int nGen2, int nLarge)
        {
            _gen0AllocCount += nGen0;
            _gen1AllocCount += nGen1;
            _gen2AllocCount += nGen2;
            _largeAllocCount += nLarge;
        }

        /// <summary>
        /// Counts one instance in the counter chosen by generation: 0, 1 and 2 map to the matching
        /// gen counter and 3 to the large-allocation counter. For generation 2, only
        /// _gen2AllocCount rises by one. Any other value, such as -1 or 4, throws ArgumentException
        /// and changes nothing.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    _gen0AllocCount++;
                    break;
                case 1:
                    _gen1AllocCount++;
                    break;
                case 2:
                    _gen2AllocCount++;
                    break;
                case 3:
                    _largeAllocCount++;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", nameof(generation));
            }
        }

        /// <summary>
        /// Merges the four generation counters after base.Add, and only when optionsToAdd includes
        /// GenerationStatistics.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);

            if ((optionsToAdd & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount += comparedInfo.Gen0AllocsCount;
                _gen1AllocCount += comparedInfo.Gen1AllocsCount;
                _gen2AllocCount += comparedInfo.Gen2AllocsCount;
                _largeAllocCount += comparedInfo.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// Holds the four per-generation counters on top of InstanceStatsCompactComparedInfo, with the
    /// same mapping and merge rules as AllocGenStatsCompactComparedInfo.
    /// </summary>
    internal class GenStatsCompactComparedInfo : InstanceStatsCompactComparedInfo
    {
        private int _gen0AllocCount, _gen1AllocCount, _gen2AllocCount, _largeAllocCount;

        internal GenStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // These counters stay at zero unless the source's Options include
            // GenerationStatistics.
            if ((comparedInfo.Options & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount = comparedInfo.Gen0AllocsCount;
                _gen1AllocCount = comparedInfo.Gen1AllocsCount;
                _gen2AllocCount = comparedInfo.Gen2AllocsCount;
                _largeAllocCount = comparedInfo.LargeAllocsCount;
            }
        }

        /// <summary>
        /// Only instance and generation statistics, the smallest flag set among these records.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.GenerationStatistics;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return _gen0AllocCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return _gen1AllocCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return _gen2AllocCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return _largeAllocCount;
            }
        }

        protected override void AddGenAllocsCore(
            int nGen0, int nGen1, int nGen2, int nLarge)
        {
            _gen0AllocCount += nGen0;
            _gen1AllocCount += nGen1;
            _gen2AllocCount += nGen2;
            _largeAllocCount += nLarge;
        }

        /// <summary>
        /// Maps generations 0, 1 and 2 to their counters and 3 to the large counter; any other
        /// value throws before a field changes.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    _gen0AllocCount++;
                    break;
                case 1:
                    _gen1AllocCount++;
                    break;
                case 2:
                    _gen2AllocCount++;
                    break;
                case 3:
                    _largeAllocCount++;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", nameof(generation));
            }
        }

        /// <summary>
        /// Runs the base merge first, then adds the generation group when optionsToAdd contains its
        /// flag.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);

            if ((optionsToAdd & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount += comparedInfo.Gen0AllocsCount;
                _gen1AllocCount += comparedInfo.Gen1AllocsCount;
                _gen2AllocCount += comparedInfo.Gen2AllocsCount;
                _largeAllocCount += comparedInfo.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// Extends GenStatsCompactComparedInfo with collected instance and byte totals, so one record
    /// carries generation and collected figures together.
    /// </summary>
    internal class GenCollectedStatsCompactComparedInfo : GenStatsCompactComparedInfo
    {
        private int _collectedInstanceCount;
        private long _collectedBytesCount;

        internal GenCollectedStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The collected totals are copied only when the source reports CollectedStatistics;
            // the GenStatsCompactComparedInfo constructor has already seeded the generation
            // counters.
            if ((comparedInfo.Options & ProfilerOptions.CollectedStatistics) != 0)
            {
                _collectedInstanceCount = comparedInfo.CollectedInstancesCount;
                _collectedBytesCount = comparedInfo.CollectedBytesCount;
            }
        }

        /// <summary>
        /// Replaces the base's flag set with one that adds CollectedStatistics;
        /// GenerationStatistics stays listed because the base fields remain.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.CollectedStatistics
                    | ProfilerOptions.GenerationStatistics;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return _collectedInstanceCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return _collectedBytesCount;
            }
        }

        /// <summary>
        /// Records a single collected instance: the count rises by one and the byte total by size,
        /// so two calls with 32 and 48 give 2 and 80.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            _collectedInstanceCount++;
            _collectedBytesCount += size;
        }

        /// <summary>
        /// GenStatsCompactComparedInfo.Add runs first and merges the generation counters; the
        /// collected totals follow, gated on CollectedStatistics.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);

            if ((optionsToAdd & ProfilerOptions.CollectedStatistics) != 0)
            {
                _collectedInstanceCount += comparedInfo.CollectedInstancesCount;
                _collectedBytesCount += comparedInfo.CollectedBytesCount;
            }
        }
    }

    /// <summary>
    /// Sibling of GenCollectedStatsCompactComparedInfo that adds allocation totals, instead of
    /// collected totals, to the generation counters.
    /// </summary>
    internal class GenAllocStatsCompactComparedInfo : GenStatsCompactComparedInfo
    {
        private int _allocatedInstanceCount;
        private long _allocatedBytesCount;

        internal GenAllocStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The allocation totals come from the source only under AllocationStatistics; the base
            // constructor has already seeded the generation counters.
            if ((comparedInfo.Options & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount = comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount = comparedInfo.AllocatedBytesCount;
            }
        }

        /// <summary>
        /// The fixed flags are instance, allocation and generation statistics, the same set
        /// AllocGenStatsCompactComparedInfo reports, though its base differs.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.AllocationStatistics
                    | ProfilerOptions.GenerationStatistics;
            }
        }

        public override int AllocatedInstancesCount
        {
            get
            {
                return _allocatedInstanceCount;
            }
        }

        public override long AllocatedBytesCount
        {
            get
            {
                return _allocatedBytesCount;
            }
        }

        /// <summary>
        /// Adds deltas to both allocation totals, the same way the other allocation-bearing records
        /// do.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            _allocatedInstanceCount += nAllocatedInstances;
            _allocatedBytesCount += nAllocatedBytes;
        }

        /// <summary>
        /// After the base merges the generation group, the allocation totals are added when
        /// optionsToAdd contains AllocationStatistics.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);
            if ((optionsToAdd & ProfilerOptions.AllocationStatistics) != 0)
            {
                _allocatedInstanceCount += comparedInfo.AllocatedInstancesCount;
                _allocatedBytesCount += comparedInfo.AllocatedBytesCount;
            }
        }
    }

    /// <summary>
    /// Adds per-generation counters to BasicAllocStatsCompactComparedInfo, so one record carries
    /// allocation, undisposed, finalized and generation counts.
    /// </summary>
    internal class BasicAllocGenStatsCompactComparedInfo : BasicAllocStatsCompactComparedInfo
    {
        private int _gen0AllocCount, _gen1AllocCount, _gen2AllocCount, _largeAllocCount;

        internal BasicAllocGenStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The per-generation counts are copied under GenerationStatistics, independently of
            // the groups the base constructor copied.
            if ((comparedInfo.Options & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount = comparedInfo.Gen0AllocsCount;
                _gen1AllocCount = comparedInfo.Gen1AllocsCount;
                _gen2AllocCount = comparedInfo.Gen2AllocsCount;
                _largeAllocCount = comparedInfo.LargeAllocsCount;
            }
        }

        /// <summary>
        /// The fixed flag set is the base set plus GenerationStatistics.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.BasicStatistics
                    | ProfilerOptions.AllocationStatistics | ProfilerOptions.GenerationStatistics
                    | ProfilerOptions.DisposeStatistics;
            }
        }

        public override int Gen0AllocsCount
        {
            get
            {
                return _gen0AllocCount;
            }
        }

        public override int Gen1AllocsCount
        {
            get
            {
                return _gen1AllocCount;
            }
        }

        public override int Gen2AllocsCount
        {
            get
            {
                return _gen2AllocCount;
            }
        }

        public override int LargeAllocsCount
        {
            get
            {
                return _largeAllocCount;
            }
        }

        protected override void AddGenAllocsCore(
            int nGen0, int nGen1, int nGen2, int nLarge)
        {
            _gen0AllocCount += nGen0;
            _gen1AllocCount += nGen1;
            _gen2AllocCount += nGen2;
            _largeAllocCount += nLarge;
        }

        /// <summary>
        /// Uses the same generation mapping as the other generation-bearing records: 3 counts as a
        /// large allocation, and values outside 0 to 3 throw.
        /// </summary>
        protected override void AddGenerationInstanceCore(int generation)
        {
            switch (generation)
            {
                case 0:
                    _gen0AllocCount++;
                    break;
                case 1:
                    _gen1AllocCount++;
                    break;
                case 2:
                    _gen2AllocCount++;
                    break;
                case 3:
                    _largeAllocCount++;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", nameof(generation));
            }
        }

        /// <summary>
        /// BasicAllocStatsCompactComparedInfo.Add merges its allocation, undisposed and finalized
        /// groups first; the generation group follows, gated on GenerationStatistics.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);

            if ((optionsToAdd & ProfilerOptions.GenerationStatistics) != 0)
            {
                _gen0AllocCount += comparedInfo.Gen0AllocsCount;
                _gen1AllocCount += comparedInfo.Gen1AllocsCount;
                _gen2AllocCount += comparedInfo.Gen2AllocsCount;
                _largeAllocCount += comparedInfo.LargeAllocsCount;
            }
        }
    }

    /// <summary>
    /// The most complete record: every group of BasicAllocGenStatsCompactComparedInfo plus
    /// collected totals.
    /// </summary>
    internal class FullStatsCompactComparedInfo : BasicAllocGenStatsCompactComparedInfo
    {
        private int _collectedInstanceCount;
        private long _collectedBytesCount;

        internal FullStatsCompactComparedInfo(CompactComparedInfo comparedInfo)
            : base(comparedInfo)
        {
            // The collected totals are seeded only when the source has CollectedStatistics, after
            // every base level has copied its own groups.
            if ((comparedInfo.Options & ProfilerOptions.CollectedStatistics) != 0)
            {
                _collectedInstanceCount = comparedInfo.CollectedInstancesCount;
                _collectedBytesCount = comparedInfo.CollectedBytesCount;
            }
        }

        /// <summary>
        /// Lists all six flags: the base set plus CollectedStatistics.
        /// </summary>
        internal override ProfilerOptions Options
        {
            get
            {
                return ProfilerOptions.InstanceStatistics | ProfilerOptions.BasicStatistics
                    | ProfilerOptions.AllocationStatistics | ProfilerOptions.CollectedStatistics
                    | ProfilerOptions.GenerationStatistics | ProfilerOptions.DisposeStatistics;
            }
        }

        public override int CollectedInstancesCount
        {
            get
            {
                return _collectedInstanceCount;
            }
        }

        public override long CollectedBytesCount
        {
            get
            {
                return _collectedBytesCount;
            }
        }

        /// <summary>
        /// Counts one collected instance and adds size to the long byte total; a size of zero still
        /// raises the count.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            _collectedInstanceCount++;
            _collectedBytesCount += size;
        }

        /// <summary>
        /// Each level's Add runs base-first, so with a full mask the allocation, undisposed,
        /// finalized and generation counts merge before the collected totals added here.
        /// </summary>
        internal override void Add(CompactComparedInfo comparedInfo, ProfilerOptions optionsToAdd)
        {
            base.Add(comparedInfo, optionsToAdd);

            if ((optionsToAdd & ProfilerOptions.CollectedStatistics) != 0)
            {
                _collectedInstanceCount += comparedInfo.CollectedInstancesCount;
                _collectedBytesCount += comparedInfo.CollectedBytesCount;
            }
        }
    }
}
