/*
 * Accumulates profiling counters for one call stack and tracks in flags which groups of counters
 * have been filled. The groups are live, new, unreachable, disposed and leaked instances,
 * allocations, finalizations, collections and per-generation allocation counts. Each Record or Add
 * method adds to its counters and sets the matching flag. CopyFrom loads another
 * PartialTypeCallStackInfo and zeroes every group that the source's flags do not mark. When
 * accumulation is done, ToVariant reads the flags to choose a PartialTypeCallStackInfo subclass
 * built from this object, falling back to a full copy of this class for some combinations.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace SessionFiles
{
    /// <summary>
    /// The fields are private and the class is sealed, so only the methods here change them, and
    /// the flags show every group recorded since the last reset or copy.
    /// </summary>
    internal sealed class MutableCallStackInfo : PartialTypeCallStackInfo
    {
        /// <summary>
        /// Bit set of CallStackInfoFlags groups that hold data; a flagged group's counters can
        /// still all be zero, because recording zero amounts also sets its flag.
        /// </summary>
        private CallStackInfoFlags flags;
        /// <summary>
        /// Instance counts are int and byte totals are long.
        /// </summary>
        private int liveInstancesCount;
        private long liveBytesCount;
        private int newLiveInstancesCount;
        private long newLiveBytesCount;
        private int disposedInstancesCount;
        private int memoryLeakInstancesCount;
        private int allocatedInstancesCount;
        private long allocatedBytesCount;
        private int undisposedInstancesCount;
        private int deltaUndisposedInstancesCount;
        private int finalizedInstancesCount;
        private int deltaFinalizedInstancesCount;
        private int gen0AllocsCount;
        private int gen1AllocsCount;
        private int gen2AllocsCount;
        private int largeAllocsCount;
        private int unreachableInstancesCount;
        private long unreachableBytesCount;
        private int collectedInstancesCount;
        private long collectedBytesCount;

        /// <summary>
        /// Starts with every counter at zero and no flags, a state ToVariant rejects until
        /// something is recorded.
        /// </summary>
        internal MutableCallStackInfo()
        {
        }

        /// <summary>
        /// Copies another info through CopyFrom; a null source gives an empty object.
        /// </summary>
        internal MutableCallStackInfo( PartialTypeCallStackInfo other )
        {
            CopyFrom( other );
        }

        /// <summary>
        /// Zeroes every counter and clears all flags, leaving the object as a new one would be;
        /// CopyFrom uses it for a null source.
        /// </summary>
        internal void ResetState()
        {
            liveInstancesCount = 0;
            liveBytesCount = 0;
            newLiveInstancesCount = 0;
            newLiveBytesCount = 0;
            disposedInstancesCount = 0;
            memoryLeakInstancesCount = 0;
            allocatedInstancesCount = 0;
            allocatedBytesCount = 0;
            undisposedInstancesCount = 0;
            deltaUndisposedInstancesCount = 0;
            finalizedInstancesCount = 0;
            deltaFinalizedInstancesCount = 0;
            gen0AllocsCount = 0;
            gen1AllocsCount = 0;
            gen2AllocsCount = 0;
            largeAllocsCount = 0;
            unreachableInstancesCount = 0;
            unreachableBytesCount = 0;
            collectedInstancesCount = 0;
            collectedBytesCount = 0;
            flags = default( CallStackInfoFlags );
        }

        internal void CopyFrom( PartialTypeCallStackInfo other )
        {
            if( other == null )
            {
                ResetState();
                return;
            }

            // The source's flags are taken unchanged and only the counters of flagged groups are
            // read from it. Unflagged groups are zeroed rather than left as they were, so nothing
            // from an earlier use survives the copy.
            flags = other.Flags;

            // The Instances group covers the live, new live, unreachable, disposed and leaked
            // counts, the same set RecordInstance fills.
            if( ( flags & CallStackInfoFlags.Instances ) != 0 )
            {
                liveInstancesCount = other.LiveInstancesCount;
                liveBytesCount = other.LiveBytesCount;
                newLiveInstancesCount = other.NewLiveInstancesCount;
                newLiveBytesCount = other.NewLiveBytesCount;
                unreachableInstancesCount = other.UnreachableInstancesCount;
                unreachableBytesCount = other.UnreachableBytesCount;
                disposedInstancesCount = other.DisposedInstancesCount;
                memoryLeakInstancesCount = other.MemoryLeakInstancesCount;
            }
            else
            {
                liveInstancesCount = 0;
                liveBytesCount = 0;
                newLiveInstancesCount = 0;
                newLiveBytesCount = 0;
                unreachableInstancesCount = 0;
                unreachableBytesCount = 0;
                disposedInstancesCount = 0;
                memoryLeakInstancesCount = 0;
            }

            if( ( flags & CallStackInfoFlags.Allocations ) != 0 )
            {
                allocatedInstancesCount = other.AllocatedInstancesCount;
                allocatedBytesCount = other.AllocatedBytesCount;
            }
            else
            {
                allocatedInstancesCount = 0;
                allocatedBytesCount = 0;
            }

            // The Finalizers group holds the undisposed and finalized totals and their deltas, as
            // RecordFinalization fills them.
            if( ( flags & CallStackInfoFlags.Finalizers ) != 0 )
            {
                undisposedInstancesCount = other.UndisposedInstancesCount;
                deltaUndisposedInstancesCount = other.DeltaUndisposedInstancesCount;
                finalizedInstancesCount = other.FinalizedInstancesCount;
                deltaFinalizedInstancesCount = other.DeltaFinalizedInstancesCount;
            }
            else
            {
                undisposedInstancesCount = 0;
                deltaUndisposedInstancesCount = 0;
                finalizedInstancesCount = 0;
                deltaFinalizedInstancesCount = 0;
            }

            if( ( flags & CallStackInfoFlags.Collections ) != 0 )
            {
                collectedInstancesCount = other.CollectedInstancesCount;
                collectedBytesCount = other.CollectedBytesCount;
            }
            else
            {
                collectedInstancesCount = 0;
                collectedBytesCount = 0;
            }

            // Generations is checked last and returns early when set; otherwise the code below
            // zeroes the four generation counters.
            if( ( flags & CallStackInfoFlags.Generations ) != 0 )
            {
                gen0AllocsCount = other.Gen0AllocsCount;
                gen1AllocsCount = other.Gen1AllocsCount;
                gen2AllocsCount = other.Gen2AllocsCount;
                largeAllocsCount = other.LargeAllocsCount;
                return;
            }

            gen0AllocsCount = 0;
            gen1AllocsCount = 0;
            gen2AllocsCount = 0;
            largeAllocsCount = 0;
        }

        /// <summary>
        /// Creates the most compact call stack info that can hold the information indicated by the flags.
        /// </summary>
        public PartialTypeCallStackInfo ToVariant()
        {
            // Each exact flag combination maps to one class. Example: Instances | Finalizers
            // yields a LiveAllocationCallStackInfo, and Finalizers alone yields an
            // AllocationCallStackInfo. Combinations with Allocations, Collections and Generations
            // together, and any with Finalizers, Collections and Generations together, yield a new
            // MutableCallStackInfo copy. Any other value, including no flags at all, reaches the
            // default case and throws InvalidOperationException.
            switch( flags )
            {
                case CallStackInfoFlags.Allocations:
                    return new AllocationCallStackInfo( this );
                case CallStackInfoFlags.Instances:
                    return new LiveCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations:
                    return new LiveAllocationCallStackInfo( this );
                case CallStackInfoFlags.Collections:
                    return new LiveCollectionCallStackInfo( this );
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Collections:
                    return new AllocationCollectionCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Collections:
                    return new LiveCollectionCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Collections:
                    return new AllocationCollectionCallStackInfo( this );
                case CallStackInfoFlags.Finalizers:
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers:
                    return new AllocationCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Finalizers:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers:
                    return new LiveAllocationCallStackInfo( this );
                case CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections:
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections:
                    return new AllocationCollectionCallStackInfo( this );
                case CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Generations:
                    return new AllocationGenerationCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Generations:
                    return new LiveGenerationCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Generations:
                    return new LiveAllocationGenerationCallStackInfo( this );
                case CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                    return new LiveCollectionGenerationCallStackInfo( this );
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                    return new MutableCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                    return new LiveCollectionGenerationCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                    return new MutableCallStackInfo( this );
                case CallStackInfoFlags.Finalizers | CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Generations:
                    return new AllocationGenerationCallStackInfo( this );
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Generations:
                    return new LiveAllocationGenerationCallStackInfo( this );
                case CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                case CallStackInfoFlags.Instances | CallStackInfoFlags.Allocations | CallStackInfoFlags.Finalizers | CallStackInfoFlags.Collections | CallStackInfoFlags.Generations:
                    return new MutableCallStackInfo( this );
                default:
                    throw new InvalidOperationException( "Invalid CallStackInfoFlags" );
            }
        }

        /// <summary>
        /// CopyFrom reads this value from its source to decide which groups to take.
        /// </summary>
        internal override CallStackInfoFlags Flags
        {
            get { return flags; }
        }

        public override int LiveInstancesCount
        {
            get { return liveInstancesCount; }
        }

        public override long LiveBytesCount
        {
            get { return liveBytesCount; }
        }

        public override int NewLiveInstancesCount
        {
            get { return newLiveInstancesCount; }
        }

        public override long NewLiveBytesCount
        {
            get { return newLiveBytesCount; }
        }

        public override int DisposedInstancesCount
        {
            get { return disposedInstancesCount; }
        }

        public override int MemoryLeakInstancesCount
        {
            get { return memoryLeakInstancesCount; }
        }

        public override int AllocatedInstancesCount
        {
            get { return allocatedInstancesCount; }
        }

        public override long AllocatedBytesCount
        {
            get { return allocatedBytesCount; }
        }

        public override int UndisposedInstancesCount
        {
            get { return undisposedInstancesCount; }
        }

        public override int DeltaUndisposedInstancesCount
        {
            get { return deltaUndisposedInstancesCount; }
        }

        public override int FinalizedInstancesCount
        {
            get { return finalizedInstancesCount; }
        }

        public override int DeltaFinalizedInstancesCount
        {
            get { return deltaFinalizedInstancesCount; }
        }

        public override int Gen0AllocsCount
        {
            get { return gen0AllocsCount; }
        }

        public override int Gen1AllocsCount
        {
            get { return gen1AllocsCount; }
        }

        public override int Gen2AllocsCount
        {
            get { return gen2AllocsCount; }
        }

        public override int LargeAllocsCount
        {
            get { return largeAllocsCount; }
        }

        public override int UnreachableInstancesCount
        {
            get { return unreachableInstancesCount; }
        }

        public override long UnreachableBytesCount
        {
            get { return unreachableBytesCount; }
        }

        public override int CollectedInstancesCount
        {
            get { return collectedInstancesCount; }
        }

        public override long CollectedBytesCount
        {
            get { return collectedBytesCount; }
        }

        /// <summary>
        /// Compares all twenty counters but not the flags, so two infos with equal counts and
        /// different flags are equal; a null other is never equal.
        /// </summary>
        public override bool Equals( PartialTypeCallStackInfo other )
        {
            return other != null
                && liveInstancesCount == other.LiveInstancesCount
                && liveBytesCount == other.LiveBytesCount
                && newLiveInstancesCount == other.NewLiveInstancesCount
                && newLiveBytesCount == other.NewLiveBytesCount
                && disposedInstancesCount == other.DisposedInstancesCount
                && memoryLeakInstancesCount == other.MemoryLeakInstancesCount
                && allocatedInstancesCount == other.AllocatedInstancesCount
                && allocatedBytesCount == other.AllocatedBytesCount
                && undisposedInstancesCount == other.UndisposedInstancesCount
                && deltaUndisposedInstancesCount == other.DeltaUndisposedInstancesCount
                && finalizedInstancesCount == other.FinalizedInstancesCount
                && deltaFinalizedInstancesCount == other.DeltaFinalizedInstancesCount
                && gen0AllocsCount == other.Gen0AllocsCount
                && gen1AllocsCount == other.Gen1AllocsCount
                && gen2AllocsCount == other.Gen2AllocsCount
                && largeAllocsCount == other.LargeAllocsCount
                && unreachableInstancesCount == other.UnreachableInstancesCount
                && unreachableBytesCount == other.UnreachableBytesCount
                && collectedInstancesCount == other.CollectedInstancesCount
                && collectedBytesCount == other.CollectedBytesCount;
        }

        /// <summary>
        /// Adds whole counts to the four generation counters at once, where RecordGeneration adds
        /// one; Generations is set even when every count is zero.
        /// </summary>
        internal void AddGenerationAllocs( int gen0Count, int gen1Count, int gen2Count, int largeCount )
        {
            gen0AllocsCount += gen0Count;
            gen1AllocsCount += gen1Count;
            gen2AllocsCount += gen2Count;
            largeAllocsCount += largeCount;
            flags |= CallStackInfoFlags.Generations;
        }

        /// <summary>
        /// Reachable instances count as live and may also count as new, disposed or leaked.
        /// Unreachable ones only add to the unreachable totals, whatever other bits state holds.
        /// Example: Reachable | New with size 24 adds 1 instance and 24 bytes to both the live and
        /// the new live counters.
        /// </summary>
        internal void RecordInstance( InstanceState state, long size )
        {
            if( ( state & InstanceState.Reachable ) != 0 )
            {
                liveInstancesCount++;
                liveBytesCount += size;

                if( ( state & InstanceState.New ) != 0 )
                {
                    newLiveInstancesCount++;
                    newLiveBytesCount += size;
                }

                if( ( state & InstanceState.Disposed ) != 0 )
                {
                    disposedInstancesCount++;
                }

                if( ( state & InstanceState.MemoryLeak ) != 0 )
                {
                    memoryLeakInstancesCount++;
                }
            }
            else
            {
                unreachableInstancesCount++;
                unreachableBytesCount += size;
            }

            // Instances is set for reachable and unreachable instances alike.
            flags |= CallStackInfoFlags.Instances;
        }

        /// <summary>
        /// Maps 0, 1 and 2 to their generation counters and 3 to the large allocation counter; any
        /// other value throws ArgumentException before the flag is set, leaving the object
        /// unchanged.
        /// </summary>
        internal void RecordGeneration( int generation )
        {
            switch( generation )
            {
                case 0:
                    gen0AllocsCount++;
                    break;
                case 1:
                    gen1AllocsCount++;
                    break;
                case 2:
                    gen2AllocsCount++;
                    break;
                case 3:
                    largeAllocsCount++;
                    break;
                default:
                    throw new ArgumentException( "Generation must be 0, 1, 2, or 3.", "generation" );
            }

            flags |= CallStackInfoFlags.Generations;
        }

        /// <summary>
        /// Both amounts are added as given, and Allocations is set even when both are zero.
        /// </summary>
        internal void RecordAllocation( int instancesCount, long bytesCount )
        {
            allocatedInstancesCount += instancesCount;
            allocatedBytesCount += bytesCount;
            flags |= CallStackInfoFlags.Allocations;
        }

        /// <summary>
        /// Adds all four finalization figures in one call and sets Finalizers.
        /// </summary>
        internal void RecordFinalization( int undisposedCount, int deltaUndisposedCount, int finalizedCount, int deltaFinalizedCount )
        {
            undisposedInstancesCount += undisposedCount;
            deltaUndisposedInstancesCount += deltaUndisposedCount;
            finalizedInstancesCount += finalizedCount;
            deltaFinalizedInstancesCount += deltaFinalizedCount;
            flags |= CallStackInfoFlags.Finalizers;
        }

        /// <summary>
        /// Each call counts one collected instance of the given size. Example: two calls with 16
        /// and 40 give 2 instances and 56 bytes.
        /// </summary>
        internal void RecordCollection( long size )
        {
            collectedInstancesCount++;
            collectedBytesCount += size;
            flags |= CallStackInfoFlags.Collections;
        }
    }
}
