/*
 * A mutable set of memory counters: live, new-live, unreachable, disposed, leak, allocated,
 * undisposed and finalized, per-generation, and collected. It is filled one event at a time by the
 * Add*Core overrides, merged from other CompactComparedInfo objects with AddCore (sums) or
 * AddMaxData (maxima), or overwritten by CopyFrom. Each add path ORs its group's flag into
 * includedData, and RepFlags exposes that value, while Flags always lists every group. CopyFrom
 * copies only the groups flagged in the source's RepFlags and zeroes the rest; AddCore merges only
 * the groups in the flags its caller passes. The file also defines ProcessTypeInstanceId, a value
 * that pairs a process id with an instance id and sorts by process first.
 */
#pragma warning disable CS1591

#region Using Directives

using A;
using System;

#endregion

namespace GaltaVan.Profiler.Memory
{
    public sealed class MutableCompactComparedInfo : CompactComparedInfo
    {
        /// <summary>
        /// AddInstanceCore counts into live only when the Reachable bit is set; an instance without
        /// that bit goes to the unreachable pair instead.
        /// </summary>
        internal int liveInstances;

        internal long liveBytes;

        /// <summary>
        /// AddInstanceCore bumps these only inside the Reachable branch, so when the object is
        /// filled only that way the new-live counts stay at or below the live counts.
        /// </summary>
        internal int newLiveInstances;

        internal long newLiveBytes;

        /// <summary>
        /// Disposed and leak counts, like new-live, are counted only for reachable instances.
        /// </summary>
        internal int disposedInstances;

        internal int memoryLeakInstances;

        internal int allocatedInstances;

        internal long allocatedBytes;

        /// <summary>
        /// These four Disposal counters are not counted per instance; they take caller-supplied
        /// amounts in the four-argument AddAllocatedInstancesCore.
        /// </summary>
        internal int undisposedInstances;

        internal int deltaUndisposedInstances;

        internal int finalizedInstances;

        internal int deltaFinalizedInstances;

        /// <summary>
        /// Raised by one per call in AddGenerationInstanceCore, where generation 3 maps to
        /// largeAllocs, or in bulk by AddGenAllocsCore.
        /// </summary>
        internal int gen0Allocs;

        internal int gen1Allocs;

        internal int gen2Allocs;

        internal int largeAllocs;

        internal int unreachableInstances;

        internal long unreachableBytes;

        /// <summary>
        /// AddCollectedInstanceCore adds one instance and its size on each call.
        /// </summary>
        internal int collectedInstances;

        internal long collectedBytes;

        /// <summary>
        /// Flags for the counter groups that have been filled or merged; returned through RepFlags.
        /// </summary>
        private ComparedInfoFlags includedData;

        /// <summary>
        /// All counters start at zero and includedData is empty, so RepFlags reports no groups
        /// until something is added.
        /// </summary>
        public MutableCompactComparedInfo() { }

        /// <summary>
        /// Goes through CopyFrom, so passing null yields an all-zero object with no flags.
        /// </summary>
        internal MutableCompactComparedInfo(CompactComparedInfo other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// includedData is reset along with the counters; otherwise a reused object would still
        /// report groups whose counts are now zero.
        /// </summary>
        internal void Clear()
        {
            liveInstances = 0;
            liveBytes = 0L;
            newLiveInstances = 0;
            newLiveBytes = 0L;

            disposedInstances = 0;
            memoryLeakInstances = 0;

            allocatedInstances = 0;
            allocatedBytes = 0L;

            undisposedInstances = 0;
            deltaUndisposedInstances = 0;
            finalizedInstances = 0;
            deltaFinalizedInstances = 0;

            gen0Allocs = 0;
            gen1Allocs = 0;
            gen2Allocs = 0;
            largeAllocs = 0;

            unreachableInstances = 0;
            unreachableBytes = 0L;

            collectedInstances = 0;
            collectedBytes = 0L;

            includedData = 0;
        }

        internal void CopyFrom(CompactComparedInfo other)
        {
            // A null source is treated as empty: every counter and flag ends up at zero.
            if (other == null)
            {
                Clear();
                return;
            }

            // The flags are taken from other's RepFlags, so the copy claims only the groups that hold data in
            // the source, not every group that the source type supports.
            includedData = other.RepFlags;
            if ((includedData & ComparedInfoFlags.Instance) != 0)
            {
                // The Instance group carries live, new-live, unreachable, disposed and memory-leak counts
                // together.
                liveInstances = other.LiveInstancesCount;
                liveBytes = other.LiveBytesCount;
                newLiveInstances = other.NewLiveInstancesCount;
                newLiveBytes = other.NewLiveBytesCount;

                unreachableInstances = other.UnreachableInstancesCount;
                unreachableBytes = other.UnreachableBytesCount;

                disposedInstances = other.DisposedInstancesCount;
                memoryLeakInstances = other.MemoryLeakInstancesCount;
            }
            else
            {
                // Zeroing is needed because CopyFrom can run on an object that already holds
                // counts; without it, a group missing from the source would keep stale values.
                liveInstances = 0;
                liveBytes = 0L;
                newLiveInstances = 0;
                newLiveBytes = 0L;

                unreachableInstances = 0;
                unreachableBytes = 0L;

                disposedInstances = 0;
                memoryLeakInstances = 0;
            }

            // The four-argument AddAllocatedInstancesCore sets Alloc along with Disposal, so a
            // source fed only that way still has its two allocation counters copied here.
            if ((includedData & ComparedInfoFlags.Alloc) != 0)
            {
                allocatedInstances = other.AllocatedInstancesCount;
                allocatedBytes = other.AllocatedBytesCount;
            }
            else
            {
                allocatedInstances = 0;
                allocatedBytes = 0L;
            }

            // Unlike the other checks, this requires the whole Disposal mask to be present, not just any
            // one of its bits.
            if ((includedData & ComparedInfoFlags.Disposal) == ComparedInfoFlags.Disposal)
            {
                undisposedInstances = other.UndisposedInstancesCount;
                deltaUndisposedInstances = other.DeltaUndisposedInstancesCount;
                finalizedInstances = other.FinalizedInstancesCount;
                deltaFinalizedInstances = other.DeltaFinalizedInstancesCount;
            }
            else
            {
                undisposedInstances = 0;
                deltaUndisposedInstances = 0;
                finalizedInstances = 0;
                deltaFinalizedInstances = 0;
            }

            // Each remaining group follows the same copy-or-zero pattern, keyed on its own flag.
            if ((includedData & ComparedInfoFlags.Collected) != 0)
            {
                collectedInstances = other.CollectedInstancesCount;
                collectedBytes = other.CollectedBytesCount;
            }
            else
            {
                collectedInstances = 0;
                collectedBytes = 0L;
            }

            if ((includedData & ComparedInfoFlags.Generation) != 0)
            {
                gen0Allocs = other.Gen0AllocsCount;
                gen1Allocs = other.Gen1AllocsCount;
                gen2Allocs = other.Gen2AllocsCount;
                largeAllocs = other.LargeAllocsCount;
            }
            else
            {
                gen0Allocs = 0;
                gen1Allocs = 0;
                gen2Allocs = 0;
                largeAllocs = 0;
            }
        }

        /// <summary>
        /// This type can hold every counter group, so it declares all flags as supported; which
        /// ones actually have data is in RepFlags.
        /// </summary>
        internal override ComparedInfoFlags Flags => ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates;

        /// <summary>
        /// Unlike Flags, this value grows only as data is added, copied or merged.
        /// </summary>
        internal override ComparedInfoFlags RepFlags => includedData;

        /// <inheritdoc />
        public override int LiveInstancesCount => liveInstances;

        /// <inheritdoc />
        public override long LiveBytesCount => liveBytes;

        /// <inheritdoc />
        public override int NewLiveInstancesCount => newLiveInstances;

        /// <inheritdoc />
        public override long NewLiveBytesCount => newLiveBytes;

        /// <inheritdoc />
        public override int DisposedInstancesCount => disposedInstances;

        /// <inheritdoc />
        public override int MemoryLeakInstancesCount => memoryLeakInstances;

        /// <inheritdoc />
        public override int AllocatedInstancesCount => allocatedInstances;

        /// <inheritdoc />
        public override long AllocatedBytesCount => allocatedBytes;

        /// <inheritdoc />
        public override int UndisposedInstancesCount => undisposedInstances;

        /// <inheritdoc />
        public override int DeltaUndisposedInstancesCount => deltaUndisposedInstances;

        /// <inheritdoc />
        public override int FinalizedInstancesCount => finalizedInstances;

        /// <inheritdoc />
        public override int DeltaFinalizedInstancesCount => deltaFinalizedInstances;

        /// <inheritdoc />
        public override int Gen0AllocsCount => gen0Allocs;

        /// <inheritdoc />
        public override int Gen1AllocsCount => gen1Allocs;

        /// <inheritdoc />
        public override int Gen2AllocsCount => gen2Allocs;

        /// <inheritdoc />
        public override int LargeAllocsCount => largeAllocs;

        /// <inheritdoc />
        public override int UnreachableInstancesCount => unreachableInstances;

        /// <inheritdoc />
        public override long UnreachableBytesCount => unreachableBytes;

        /// <inheritdoc />
        public override int CollectedInstancesCount => collectedInstances;

        /// <inheritdoc />
        public override long CollectedBytesCount => collectedBytes;

        /// <inheritdoc />
        public override bool Equals(CompactComparedInfo other)
        {
            // Compares the twenty counters by value but not includedData. For example, a cleared
            // object equals one that has only had AddGenAllocsCore(0, 0, 0, 0) called on it, even
            // though the second reports Generation in RepFlags.
            return other != null &&
                liveBytes == other.LiveBytesCount &&
                allocatedBytes == other.AllocatedBytesCount &&
                liveInstances == other.LiveInstancesCount &&
                newLiveInstances == other.NewLiveInstancesCount &&
                newLiveBytes == other.NewLiveBytesCount &&
                disposedInstances == other.DisposedInstancesCount &&
                memoryLeakInstances == other.MemoryLeakInstancesCount &&
                allocatedInstances == other.AllocatedInstancesCount &&
                undisposedInstances == other.UndisposedInstancesCount &&
                deltaUndisposedInstances == other.DeltaUndisposedInstancesCount &&
                finalizedInstances == other.FinalizedInstancesCount &&
                deltaFinalizedInstances == other.DeltaFinalizedInstancesCount &&
                gen0Allocs == other.Gen0AllocsCount &&
                gen1Allocs == other.Gen1AllocsCount &&
                gen2Allocs == other.Gen2AllocsCount &&
                largeAllocs == other.LargeAllocsCount &&
                unreachableInstances == other.UnreachableInstancesCount &&
                unreachableBytes == other.UnreachableBytesCount &&
                collectedInstances == other.CollectedInstancesCount &&
                collectedBytes == other.CollectedBytesCount;
        }

        /// <summary>
        /// Adds bulk generation counts and marks the Generation group as holding data even when all four
        /// deltas are zero.
        /// </summary>
        protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
        {
            // Each argument is added to its own counter.
            gen0Allocs += nGen0;
            gen1Allocs += nGen1;
            gen2Allocs += nGen2;
            largeAllocs += nLarge;
            includedData |= ComparedInfoFlags.Generation;
        }

        /// <summary>
        /// Reachable instances count as live; anything else counts as unreachable. Instance is set in both
        /// cases.
        /// </summary>
        protected override void AddInstanceCore(InstanceState state, long size)
        {
            // Example: Reachable|New with size 100 adds 1 and 100 to both the live pair and the
            // new-live pair, and sets only Instance. A state without Reachable and size 40 adds 1
            // and 40 to the unreachable pair and sets both InstanceStates and Instance.
            if ((state & InstanceState.Reachable) != 0)
            {
                // In an unchecked block, counts and byte sums that overflow wrap around instead of
                // throwing.
                unchecked
                {
                    this.liveInstances++;
                    this.liveBytes += size;

                    if ((state & InstanceState.New) != 0)
                    {
                        this.newLiveInstances++;
                        this.newLiveBytes += size;
                    }

                    if ((state & InstanceState.Disposed) != 0)
                    {
                        this.disposedInstances++;
                        // InstanceStates marks that disposed, leak or unreachable counts are present, which AddCore
                        // uses to decide whether to merge them.
                        this.includedData |= ComparedInfoFlags.InstanceStates;
                    }
                    if ((state & InstanceState.MemoryLeak) != 0)
                    {
                        this.memoryLeakInstances++;
                        this.includedData |= ComparedInfoFlags.InstanceStates;
                    }
                }
            }
            else
            {
                unchecked
                {
                    this.unreachableInstances++;
                    this.unreachableBytes += size;
                    this.includedData |= ComparedInfoFlags.InstanceStates;
                }
            }
            this.includedData |= ComparedInfoFlags.Instance;
        }

        protected override void AddGenerationInstanceCore(int generation)
        {
            // Generations 0 to 2 map to their own counters and 3 maps to large allocations. Any
            // other value throws before the flag is set, so a rejected call leaves the object
            // unchanged.
            switch (generation)
            {
                case 0:
                    this.gen0Allocs++;
                    break;
                case 1:
                    this.gen1Allocs++;
                    break;
                case 2:
                    this.gen2Allocs++;
                    break;
                case 3:
                    this.largeAllocs++;
                    break;
                default:
                    throw new ArgumentException("Generation must be 0, 1, 2, or 3.", nameof(generation));
            }

            this.includedData |= ComparedInfoFlags.Generation;
        }

        /// <summary>
        /// Adds caller totals for allocated instances and bytes, not a single instance, so one call
        /// can account for many allocations.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nAllocatedInstances, long nAllocatedBytes)
        {
            unchecked
            {
                this.allocatedInstances += nAllocatedInstances;
                this.allocatedBytes += nAllocatedBytes;
                this.includedData |= ComparedInfoFlags.Alloc;
            }
        }

        /// <summary>
        /// Sets Alloc as well as Disposal, so this group also marks allocation data as present even though no
        /// allocation counter changes.
        /// </summary>
        protected override void AddAllocatedInstancesCore(int nUndisposedInstances, int nDeltaUndisposedInstances, int nFinalizedInstances, int nDeltaFinalizedInstances)
        {
            // All four Disposal counters are added together, so the group is always updated as a
            // whole.
            unchecked
            {
                this.undisposedInstances += nUndisposedInstances;
                this.deltaUndisposedInstances += nDeltaUndisposedInstances;
                this.finalizedInstances += nFinalizedInstances;
                this.deltaFinalizedInstances += nDeltaFinalizedInstances;
                this.includedData |= ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc;
            }
        }

        /// <summary>
        /// Records one collected instance of the given size per call.
        /// </summary>
        protected override void AddCollectedInstanceCore(long size)
        {
            unchecked
            {
                this.collectedInstances++;
                this.collectedBytes += size;
                this.includedData |= ComparedInfoFlags.Collected;
            }
        }

        internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags dataFlags)
        {
            unchecked
            {
                // The caller's dataFlags, not other's RepFlags, decide both what is merged and
                // what this object then reports. Groups left out of dataFlags are not touched
                // here, whereas CopyFrom zeroes them.
                includedData |= dataFlags;
                // Instance merges only live and new-live counts; unreachable, disposed and leak counts
                // need InstanceStates, unlike CopyFrom where Instance covers all of them.
                if ((dataFlags & ComparedInfoFlags.Instance) != 0)
                {
                    this.liveInstances += other.LiveInstancesCount;
                    liveBytes += other.LiveBytesCount;
                    this.newLiveInstances += other.NewLiveInstancesCount;
                    newLiveBytes += other.NewLiveBytesCount;
                }

                // Requires every bit of the InstanceStates mask, not just one.
                if ((dataFlags & ComparedInfoFlags.InstanceStates) == ComparedInfoFlags.InstanceStates)
                {
                    unreachableInstances += other.UnreachableInstancesCount;
                    unreachableBytes += other.UnreachableBytesCount;

                    this.disposedInstances += other.DisposedInstancesCount;
                    this.memoryLeakInstances += other.MemoryLeakInstancesCount;
                }

                if ((dataFlags & ComparedInfoFlags.Alloc) != 0)
                {
                    this.allocatedInstances += other.AllocatedInstancesCount;
                    allocatedBytes += other.AllocatedBytesCount;
                }

                // Any Disposal bit is enough here, while CopyFrom requires the full Disposal mask.
                if ((dataFlags & ComparedInfoFlags.Disposal) != 0)
                {
                    this.undisposedInstances += other.UndisposedInstancesCount;
                    this.deltaUndisposedInstances += other.DeltaUndisposedInstancesCount;
                    this.finalizedInstances += other.FinalizedInstancesCount;
                    this.deltaFinalizedInstances += other.DeltaFinalizedInstancesCount;
                }

                if ((dataFlags & ComparedInfoFlags.Collected) != 0)
                {
                    this.collectedInstances += other.CollectedInstancesCount;
                    this.collectedBytes += other.CollectedBytesCount;
                }

                if ((dataFlags & ComparedInfoFlags.Generation) != 0)
                {
                    this.gen0Allocs += other.Gen0AllocsCount;
                    this.gen1Allocs += other.Gen1AllocsCount;
                    this.gen2Allocs += other.Gen2AllocsCount;
                    this.largeAllocs += other.LargeAllocsCount;
                }
            }
        }

        /// <summary>
        /// Keeps the larger of each pair of counters instead of summing; for example, 5 live
        /// instances here and 8 in other leave 8. It reads other's counters regardless of either
        /// object's flags and does not change includedData. other must not be null, since there is
        /// no null check as in CopyFrom.
        /// </summary>
        public void AddMaxData(CompactComparedInfo other)
        {
            this.allocatedInstances = System.Math.Max(this.allocatedInstances, other.AllocatedInstancesCount);
            this.allocatedBytes = System.Math.Max(this.allocatedBytes, other.AllocatedBytesCount);

            this.liveInstances = System.Math.Max(this.liveInstances, other.LiveInstancesCount);
            this.liveBytes = System.Math.Max(this.liveBytes, other.LiveBytesCount);
            this.newLiveInstances = System.Math.Max(this.newLiveInstances, other.NewLiveInstancesCount);
            this.newLiveBytes = System.Math.Max(this.newLiveBytes, other.NewLiveBytesCount);

            this.memoryLeakInstances = System.Math.Max(this.memoryLeakInstances, other.MemoryLeakInstancesCount);
            this.disposedInstances = System.Math.Max(this.disposedInstances, other.DisposedInstancesCount);
            this.deltaUndisposedInstances = System.Math.Max(this.deltaUndisposedInstances, other.DeltaUndisposedInstancesCount);

            this.unreachableInstances = System.Math.Max(this.unreachableInstances, other.UnreachableInstancesCount);
            this.unreachableBytes = System.Math.Max(this.unreachableBytes, other.UnreachableBytesCount);

            this.gen0Allocs = System.Math.Max(this.gen0Allocs, other.Gen0AllocsCount);
            this.gen1Allocs = System.Math.Max(this.gen1Allocs, other.Gen1AllocsCount);
            this.gen2Allocs = System.Math.Max(this.gen2Allocs, other.Gen2AllocsCount);
            this.largeAllocs = System.Math.Max(this.largeAllocs, other.LargeAllocsCount);
            this.collectedInstances = System.Math.Max(this.collectedInstances, other.CollectedInstancesCount);
            this.collectedBytes = System.Math.Max(this.collectedBytes, other.CollectedBytesCount);
        }
    }

    /// <summary>
    /// Defines an ID that uniquely identifies a type instance.
    /// </summary>
    public struct ProcessTypeInstanceId : IFormattable, IComparable, IEquatable<ProcessTypeInstanceId>, IComparable<ProcessTypeInstanceId>
    {
        /// <summary>
        /// Empty id.
        /// </summary>
        public static ProcessTypeInstanceId Empty;

        /// <summary>
        /// Stored as the raw value of a SessionProcessId and turned back into one by ProcessId.
        /// </summary>
        private int processId;

        /// <summary>
        /// Stored as the raw value of a TypeInstanceId and turned back into one by InstanceId.
        /// </summary>
        private uint instanceId;

        internal ProcessTypeInstanceId(SessionProcessId processId, TypeInstanceId instanceId)
        {
            this.processId = processId.ToValue();
            this.instanceId = instanceId.ToValue();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // N0 adds group separators in the current culture; with en-US, process 1234 and
            // instance 56 print as "#1,234.56".
            return "#" + processId.ToString("N0") + "." + instanceId.ToString("N0");
        }

        internal SessionProcessId ProcessId => new SessionProcessId(processId);

        internal TypeInstanceId InstanceId => new TypeInstanceId(instanceId);

        /// <inheritdoc/>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format argument is not read; only formatProvider changes the output, and both
            // numbers are always written as N0.
            return "#" + processId.ToString("N0", formatProvider) + "." + instanceId.ToString("N0", formatProvider);
        }

        /// <inheritdoc/>
        public static bool operator ==(ProcessTypeInstanceId x, ProcessTypeInstanceId y)
        {
            // Two ids are equal only when both the instance and the process match; Equals uses the
            // same test.
            return x.instanceId == y.instanceId && x.processId == y.processId;
        }

        /// <inheritdoc/>
        public static bool operator !=(ProcessTypeInstanceId x, ProcessTypeInstanceId y)
        {
            return x.instanceId != y.instanceId || x.processId != y.processId;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is ProcessTypeInstanceId && Equals((ProcessTypeInstanceId)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Example: instance 1 and process 2 give 1 * 16777619 + 2 = 16777621. Instance ids
            // above int.MaxValue become negative when cast to int.
            return (int)instanceId * 16777619 + processId;
        }

        /// <inheritdoc/>
        public bool Equals(ProcessTypeInstanceId other)
        {
            return instanceId == other.instanceId && processId == other.processId;
        }

        /// <inheritdoc/>
        int IComparable.CompareTo(object obj)
        {
            // Null fails the is test as well, so both null and values of other types throw
            // ArgumentException.
            if (!(obj is ProcessTypeInstanceId))
            {
                throw new ArgumentException("The provided object is not a ProcessTypeInstanceId", nameof(obj));
            }

            var other = (ProcessTypeInstanceId)obj;

            return CompareTo(other);
        }

        /// <inheritdoc/>
        public int CompareTo(ProcessTypeInstanceId other)
        {
            // Sorts by process id and then by instance id, so (1, 900) comes before (2, 5).
            var result = processId.CompareTo(other.processId);
            if (result == 0)
                result = instanceId.CompareTo(other.instanceId);
            return result;
        }
    }
}
