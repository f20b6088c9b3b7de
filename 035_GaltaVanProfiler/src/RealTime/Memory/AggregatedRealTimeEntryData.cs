/*
 * Keeps running totals of memory values for one aggregated entry, split into four value groups:
 * full GC, GC, delta and allocations. Three flag sets decide what is known about each group.
 * fieldFlags marks groups that received values, reducedFields marks groups whose source data was
 * reduced, and changedFields marks groups that changed since the caller's last known report. The
 * Add methods sum values and set flags, and the AggregateReduced methods only set flags. Read and
 * Write send the three flag bytes and then only the groups that are changed, present and not
 * reduced, so both methods must keep the same group order.
 */
using System;
using System.IO;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Contains aggregated entry data.
    /// </summary>
    public class AggregatedRealTimeEntryData
    {
        /// <summary>
        /// Groups whose values changed after the caller's last known report; only these groups
        /// carry values on the wire.
        /// </summary>
        private RealTimeFieldFlags changedFields;
        /// <summary>
        /// Groups whose underlying data was reduced. Every getter masks these out, so a reduced
        /// group reads as null even if values were added to it.
        /// </summary>
        private RealTimeFieldFlags reducedFields;
        /// <summary>
        /// Groups that had at least one value added; a group missing here reads as null from its
        /// getters.
        /// </summary>
        private RealTimeFieldFlags fieldFlags;
        /// <summary>
        /// Running sums: every Add call adds into these fields, so an instance fed by several
        /// entries holds their total.
        /// </summary>
        private int totalInstancesCount;
        private long totalBytesCount;
        private int disposedInstancesCount;
        private int undisposedInstancesCount;
        private int finalizedInstancesCount;
        private int liveInstancesCount;
        private long liveBytesCount;
        /// <summary>
        /// AddAllocsBase adds its totalAllocs and totalBytes arguments here as given; this class
        /// does no division by time.
        /// </summary>
        private double allocsPerSec;
        private double bytesPerSec;

        /// <summary>
        /// All flag sets start empty, so every nullable getter returns null until an Add method
        /// runs.
        /// </summary>
        public AggregatedRealTimeEntryData()
        {
        }

        internal AggregatedRealTimeEntryData(BinaryReader reader)
        {
            // Derived reader constructors chain to the parameterless base constructor and call
            // Read themselves, so the override runs exactly once.
            Read(reader);
        }

        /// <summary>
        /// Reads three flag bytes, then the value groups in the fixed order full GC, GC, delta,
        /// allocations. Write must emit the groups in the same order.
        /// </summary>
        internal virtual void Read(BinaryReader reader)
        {
            changedFields = (RealTimeFieldFlags)reader.ReadByte();
            fieldFlags = (RealTimeFieldFlags)reader.ReadByte();
            reducedFields = (RealTimeFieldFlags)reader.ReadByte();

            // Only groups that are changed, present and not reduced have values in the stream.
            // Example: changed = Delta|Gc, present = Delta|Gc|Allocs and reduced = Gc give Delta
            // alone, so an int and a long follow the flag bytes.
            var returnedFields = changedFields & fieldFlags & ~reducedFields;
            if ((returnedFields & RealTimeFieldFlags.FullGc) != 0)
            {
                liveInstancesCount = reader.ReadInt32();
                liveBytesCount = reader.ReadInt64();
                disposedInstancesCount = reader.ReadInt32();
            }

            if ((returnedFields & RealTimeFieldFlags.Gc) != 0)
            {
                undisposedInstancesCount = reader.ReadInt32();
                finalizedInstancesCount = reader.ReadInt32();
            }

            if ((returnedFields & RealTimeFieldFlags.Delta) != 0)
            {
                totalInstancesCount = reader.ReadInt32();
                totalBytesCount = reader.ReadInt64();
            }

            if ((returnedFields & RealTimeFieldFlags.Allocs) != 0)
            {
                allocsPerSec = reader.ReadDouble();
                bytesPerSec = reader.ReadDouble();
            }
        }

        internal virtual void Write(BinaryWriter writer)
        {
            // The cast to byte keeps only the low eight bits, so every flag the class uses must
            // fit in one byte for the round trip to work.
            writer.Write((byte)changedFields);
            writer.Write((byte)fieldFlags);
            writer.Write((byte)reducedFields);

            // This is the same mask that Read computes. A group that is present but unchanged
            // writes nothing, and after a round trip its field holds whatever value the reading
            // instance already had.
            var returnedFields = changedFields & fieldFlags & ~reducedFields;
            if ((returnedFields & RealTimeFieldFlags.FullGc) != 0)
            {
                writer.Write(liveInstancesCount);
                writer.Write(liveBytesCount);
                writer.Write(disposedInstancesCount);
            }

            if ((returnedFields & RealTimeFieldFlags.Gc) != 0)
            {
                writer.Write(undisposedInstancesCount);
                writer.Write(finalizedInstancesCount);
            }

            if ((returnedFields & RealTimeFieldFlags.Delta) != 0)
            {
                writer.Write(totalInstancesCount);
                writer.Write(totalBytesCount);
            }

            if ((returnedFields & RealTimeFieldFlags.Allocs) != 0)
            {
                writer.Write(allocsPerSec);
                writer.Write(bytesPerSec);
            }
        }

        /// <summary>
        /// Gets the number of live and unreferenced instances (of this type or in this resource). 
        /// </summary>
        public int? TotalInstancesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Delta) == 0) ? default(int?) : this.totalInstancesCount;

        /// <summary>
        /// Null unless Delta is present and not reduced. changedFields plays no part, so an
        /// unchanged group still returns its stored value.
        /// </summary>
        public long? TotalBytesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Delta) == 0) ? default(long?) : this.totalBytesCount;

        /// <summary>
        /// Gets the number of live instances (of this type or in this resource).
        /// Only valid if a full GC has been performed this report interval.
        /// </summary>
        public int? LiveInstancesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.FullGc) == 0) ? default(int?) : this.liveInstancesCount;

        public long? LiveBytesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.FullGc) == 0) ? default(long?) : this.liveBytesCount;

        public int? DisposedInstancesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.FullGc) == 0) ? default(int?) : this.disposedInstancesCount;

        /// <summary>
        /// Gets the number of instances that have been finalized but not disposed.
        /// Only valid if a full GC has been performed this report interval.
        /// </summary>
        public int? FinalizedInstancesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Gc) == 0) ? default(int?) : this.finalizedInstancesCount;

        /// <summary>
        /// Gets the number of unreferenced instances that haven't been finalized.
        /// Only valid if a full GC has been performed this report interval.
        /// </summary>
        public int? UndisposedInstancesCount => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Gc) == 0) ? default(int?) : this.undisposedInstancesCount;

        /// <summary>
        /// Null unless the Allocs group is present and not reduced; BytesPerSec follows the same
        /// rule.
        /// </summary>
        public double? AllocsPerSec => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Allocs) == 0) ? default(double?) : this.allocsPerSec;

        public double? BytesPerSec => ((fieldFlags & ~reducedFields & RealTimeFieldFlags.Allocs) == 0) ? default(double?) : this.bytesPerSec;

        /// <summary>
        /// Exposed so derived classes can build the same changed-present-not-reduced mask for their
        /// own groups.
        /// </summary>
        public RealTimeFieldFlags ChangedFields => changedFields;

        public RealTimeFieldFlags ReducedFields => reducedFields;

        internal RealTimeFieldFlags FieldFlags => fieldFlags;

        /// <summary>
        /// Adds one entry's instance and byte counts and marks Delta present. hasChanged only ever
        /// adds the changed flag, so once any merged entry reports a change, the whole aggregate
        /// counts as changed.
        /// </summary>
        internal void AddDelta(ExtendedSize counts, bool hasChanged)
        {
            totalInstancesCount += counts.InstancesCount;
            totalBytesCount += counts.BytesCount;
            fieldFlags |= RealTimeFieldFlags.Delta;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Delta;
            }
        }

        /// <summary>
        /// Marks Delta reduced without touching the sums, so values added before or after this call
        /// stay hidden from TotalInstancesCount and TotalBytesCount.
        /// </summary>
        internal void AggregateReducedDelta(bool hasChanged)
        {
            reducedFields |= RealTimeFieldFlags.Delta;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Delta;
            }
        }

        /// <summary>
        /// Adds allocation totals and marks Allocs present; AggregateReducedAllocsBase hides them
        /// again.
        /// </summary>
        internal void AddAllocsBase(double totalAllocs, double totalBytes, bool hasChanged)
        {
            allocsPerSec += totalAllocs;
            bytesPerSec += totalBytes;
            this.fieldFlags |= RealTimeFieldFlags.Allocs;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Allocs;
            }
        }

        /// <summary>
        /// Generic form of the Add methods for groups defined by derived classes: it sets presence
        /// and, if changed, the changed flag for every bit in fieldsFlags.
        /// </summary>
        protected void AddValueFields(RealTimeFieldFlags fieldsFlags, bool changed)
        {
            this.fieldFlags |= fieldsFlags;
            if (changed)
            {
                changedFields |= fieldsFlags;
            }
        }
        /// <summary>
        /// Lets derived summary classes flag their own value groups as reduced, with the same
        /// rules as the reduced base groups.
        /// </summary>
        protected void AddReducedFields(RealTimeFieldFlags fieldsFlags, bool changed)
        {
            reducedFields |= fieldsFlags;
            if (changed)
            {
                changedFields |= fieldsFlags;
            }
        }

        internal void AggregateReducedAllocsBase(bool hasChanged)
        {
            reducedFields |= RealTimeFieldFlags.Allocs;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Allocs;
            }
        }
        /// <summary>
        /// Adds undisposed and finalized counts for one entry and marks the GC group present.
        /// </summary>
        internal void AddGc(int undisposedInstances, int finalizedInstances, bool hasChanged)
        {
            undisposedInstancesCount += undisposedInstances;
            finalizedInstancesCount += finalizedInstances;
            fieldFlags |= RealTimeFieldFlags.Gc;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Gc;
            }
        }

        internal void AggregateReducedGc(bool hasChanged)
        {
            reducedFields |= RealTimeFieldFlags.Gc;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.Gc;
            }
        }

        /// <summary>
        /// Adds live instance and byte counts plus disposed instances and marks the full GC group
        /// present; LiveInstancesCount, LiveBytesCount and DisposedInstancesCount read these
        /// values.
        /// </summary>
        internal void AddFullGc(ExtendedSize liveCounts, int disposedInstances, bool hasChanged)
        {
            liveInstancesCount += liveCounts.InstancesCount;
            liveBytesCount += liveCounts.BytesCount;
            this.disposedInstancesCount += disposedInstances;
            fieldFlags |= RealTimeFieldFlags.FullGc;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.FullGc;
            }
        }

        /// <summary>
        /// Reducing the full GC group hides all three full GC values at once, because they share
        /// one flag.
        /// </summary>
        internal void AggregateReducedFullGc(bool hasChanged)
        {
            reducedFields |= RealTimeFieldFlags.FullGc;
            if (hasChanged)
            {
                changedFields |= RealTimeFieldFlags.FullGc;
            }
        }
    }
}
