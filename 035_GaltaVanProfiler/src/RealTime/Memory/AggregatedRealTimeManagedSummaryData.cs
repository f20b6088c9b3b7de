/*
 * Adds process-wide GC summary values to the base aggregate: per-generation collection counts,
 * bytes moved and reference counts. Two extra flag groups, GcSummary and FullGcSummary, are stored
 * in the base flag sets through AddValueFields and AddReducedFields, so presence, reduction and
 * change follow the same rules as the base groups. Serialization appends these groups after the
 * base payload, using the same changed-present-not-reduced mask.
 */
using System;
using System.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public class AggregatedRealTimeManagedSummaryData : AggregatedRealTimeEntryData
    {
        /// <summary>
        /// Running sums that AddGcSummary fills and that the GcSummary flag guards.
        /// </summary>
        private int gen0GcCounts;
        private int gen1GcCounts;
        private int gen2GcCounts;
        private long bytesMoved;

        private int rootReferencesCount;
        private int nonNullReferencesCount;
        /// <summary>
        /// The only value in the FullGcSummary group, so it can be known while the other summary
        /// values are null, and the reverse.
        /// </summary>
        private int objectReferencesCount;

        internal AggregatedRealTimeManagedSummaryData()
        {
        }

        /// <summary>
        /// Chains to the parameterless base constructor and then runs the Read override, which
        /// reads the base payload first.
        /// </summary>
        internal AggregatedRealTimeManagedSummaryData(BinaryReader reader)
        {
            Read(reader);
        }

        /// <summary>
        /// This getter and the five after it share the GcSummary flag. Reducing that group hides
        /// all six at once.
        /// </summary>
        public int? Gen0GcCounts => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(int?) : this.gen0GcCounts;

        public int? Gen1GcCounts => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(int?) : this.gen1GcCounts;

        public int? Gen2GcCounts => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(int?) : this.gen2GcCounts;

        public int? RootReferencesCount => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(int?) : this.rootReferencesCount;

        public int? NonNullReferencesCount => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(int?) : this.nonNullReferencesCount;

        public long? BytesMoved => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.GcSummary) == 0) ? default(long?) : this.bytesMoved;

        public int? ObjectReferencesCount => ((FieldFlags & ~ReducedFields & RealTimeFieldFlags.FullGcSummary) == 0) ? default(int?) : this.objectReferencesCount;

        /// <summary>
        /// Each argument is added to its running sum. hasChanged marks the whole GcSummary group
        /// changed, so all six values are written by Write.
        /// </summary>
        internal void AddGcSummary(
            int gen0GcCounts, int gen1GcCounts, int gen2GcCounts,
            long bytesMoved, int rootReferences, int nonNullReferences,
            bool hasChanged)
        {
            this.gen0GcCounts += gen0GcCounts;
            this.gen1GcCounts += gen1GcCounts;
            this.gen2GcCounts += gen2GcCounts;
            this.bytesMoved += bytesMoved;
            rootReferencesCount += rootReferences;
            nonNullReferencesCount += nonNullReferences;
            AddValueFields(RealTimeFieldFlags.GcSummary, hasChanged);
        }

        internal void AddFullGcSummary(
            int objectReferences,
            bool hasChanged)
        {
            objectReferencesCount += objectReferences;
            // Summing goes through AddValueFields, so this group's flags are kept in the same sets
            // as the base groups.
            AddValueFields(RealTimeFieldFlags.FullGcSummary, hasChanged);
        }

        /// <summary>
        /// The GC reports were reduced, so the GC summary values are no longer known.
        /// </summary>
        internal void OnGcReportsReduced(bool hasChanged)
        {
            AddReducedFields(RealTimeFieldFlags.GcSummary, hasChanged);
        }

        /// <summary>
        /// The full GC reports were reduced, so the full GC summary values are no longer known.
        /// </summary>
        internal void OnFullGcReportsReduced(bool hasChanged)
        {
            AddReducedFields(RealTimeFieldFlags.FullGcSummary, hasChanged);
        }

        internal override void Read(BinaryReader reader)
        {
            // The base call must come first: it reads the flag bytes that ChangedFields,
            // FieldFlags and ReducedFields report, and the summary mask depends on them.
            base.Read(reader);

            // Example: FieldFlags = GcSummary|FullGcSummary, ChangedFields = GcSummary and nothing
            // reduced give GcSummary alone, so five ints and one long follow and
            // objectReferencesCount is not read.
            var returnedSummaries = ChangedFields & FieldFlags & ~ReducedFields;
            if ((returnedSummaries & RealTimeFieldFlags.GcSummary) != 0)
            {
                gen0GcCounts = reader.ReadInt32();
                gen1GcCounts = reader.ReadInt32();
                gen2GcCounts = reader.ReadInt32();
                bytesMoved = reader.ReadInt64();
                rootReferencesCount = reader.ReadInt32();
                nonNullReferencesCount = reader.ReadInt32();
            }

            if ((returnedSummaries & RealTimeFieldFlags.FullGcSummary) != 0)
            {
                objectReferencesCount = reader.ReadInt32();
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // Summary groups follow the base payload in the same order Read expects: GcSummary
            // values first, then the object reference count.
            base.Write(writer);
            var returnedSummaries = ChangedFields & FieldFlags & ~ReducedFields;

            if ((returnedSummaries & RealTimeFieldFlags.GcSummary) != 0)
            {
                writer.Write(gen0GcCounts);
                writer.Write(gen1GcCounts);
                writer.Write(gen2GcCounts);
                writer.Write(bytesMoved);
                writer.Write(rootReferencesCount);
                writer.Write(nonNullReferencesCount);
            }

            if ((returnedSummaries & RealTimeFieldFlags.FullGcSummary) != 0)
            {
                writer.Write(objectReferencesCount);
            }
        }
    }
}
