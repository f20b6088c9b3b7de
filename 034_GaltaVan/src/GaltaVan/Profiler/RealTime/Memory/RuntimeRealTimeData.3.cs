/*
 * Keeps the live memory statistics for one managed runtime: one entry per type (keyed by type id
 * and metadata token), one summary entry per metadata token, a runtime-wide entry, and history
 * buffers of report times and GC report indices. Data arrives in three ways: AddTypeData reads
 * recorded frames from a ProtocolReader, ApplyActiveSessionReport folds in an active-session
 * memory report, and ApplyPassiveSessionReport folds in an instance report. Write serializes the
 * same state in the order AddTypeData reads it back. After each update the four aggregate counters
 * are rebuilt, and Invalidate and Initialize rebuild them again for a new view range.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Owner hooks are raised as entries are created (OnRealTimeTypeEntryCreated,
    /// OnRealTimeTypeSummaryEntryCreated), and Owner.IsExtendedType decides whether a type entry
    /// counts toward the heap totals or the non-heap totals.
    /// </summary>
    public class RuntimeRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Keyed by the pair of type id and metadata token, so one type id may own several entries
        /// if it arrives with different tokens.
        /// </summary>
        private Dictionary<TypeInfoKey<ulong>, RealTimeTypeEntry> typeEntries;

        /// <summary>
        /// Keyed by metadata token alone, so every type entry whose definition has the same token
        /// feeds the same summary.
        /// </summary>
        private Dictionary<uint, RealTimeTypeSummaryEntry> summaryEntries;

        /// <summary>
        /// Sum of Counter over extended type entries, all summary entries and the runtime entry,
        /// rebuilt after each update.
        /// </summary>
        private int heapCounter;

        /// <summary>
        /// Sum of FixedCounter over the same set that heapCounter covers; HeapSize exposes this
        /// value.
        /// </summary>
        private int fixedCounter;

        /// <summary>
        /// Sum of Counter over type entries that Owner.IsExtendedType rejects.
        /// </summary>
        private int nonHeapCounter;

        /// <summary>
        /// Sum of FixedCounter over non-extended type entries; NonHeapSize exposes this value.
        /// </summary>
        private int referencedCounter;

        /// <summary>
        /// Grows by each passive report's instance count and is never reset in this class.
        /// </summary>
        private int passiveCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeRealTimeData" /> class.
        /// </summary>
        /// <param name="owner">The data's <see cref="FullRealTimeData"></see> owner.</param>
        /// <param name="runtime">The data's <see cref="ManagedRuntime"></see>.</param>
	    internal RuntimeRealTimeData(FullRealTimeData owner, Runtime.ManagedRuntime runtime)  :
            base(owner)
        {
            // Runtime is set first because type definitions are later looked up against it.
            Runtime = runtime;
            AccumulatedReportTimes = new TimeCollection(0);
            // Initial capacity of 1000 only avoids early rehashing; the dictionary still grows
            // past that size.
            typeEntries = new Dictionary<TypeInfoKey<ulong>, RealTimeTypeEntry>(1000);
            summaryEntries = new Dictionary<uint, RealTimeTypeSummaryEntry>();
            
            // Every history buffer starts from a base index of 0; BeginInitializeReports can move
            // the report-time base later.
            GcReports = new RealTimeRuntimeGcBuffer(0);
            GcReportIndices = new IndicesHistoryBuffer(0);
            FullGcReports = new RealTimeRuntimeFullGcBuffer(0);
            FullGcReportIndices = new IndicesHistoryBuffer(0);
            // The runtime entry is handed the same GC buffer instances, so reports added to
            // GcReports and FullGcReports here are visible to it without copying.
            RuntimeEntry = new RealTimeRuntimeEntry(runtime, this.GcReports, this.FullGcReports);
        }

        /// <summary>
        /// Must be called before any report time is added, because it sets where linear indexing of
        /// report times begins.
        /// </summary>
        internal void BeginInitializeReports(int reportCount)
        {
            // Rejects the call once report times exist, since moving the base index then would
            // shift the meaning of existing entries.
            if (AccumulatedReportTimes.Count != 0)
            {
                throw new ArgumentException("Cannot initialize initial report count when real-time data has been added.");
            }

            // The base is one below the report count. For example, reportCount 10 gives base 9,
            // and Write later relies on this exact relation.
            AccumulatedReportTimes.LinearIndexBase = reportCount - 1;
            AccumulatedReportTimes.ExpandLinearTotalCount(0.0);
        }

        /// <summary>
        /// Reads one frame in a fixed order: GC index buffers, report times, GC and full GC
        /// reports, type entries, then summary entries. Write produces this same order. A non-null
        /// assemblies collection makes unknown type ids acceptable by recording them as
        /// uninitialized; without it an unknown id raises an IOException.
        /// </summary>
        internal void AddTypeData(ProtocolReader pr, bool isKeyFrame, int reportCount, GaltaVan.Metadata.Managed.AssemblyCollection assemblies)
        {
            ProfiledProcess process = Owner.Process;

            // The index and time buffers are read before the totals snapshot below, so the
            // snapshot reflects counts that include this frame.
            this.GcReportIndices.Add(pr, isKeyFrame, reportCount);
            this.FullGcReportIndices.Add(pr, isKeyFrame, reportCount);
            this.AccumulatedReportTimes.Add(pr, isKeyFrame, reportCount);

            this.GcReports.Add(pr, isKeyFrame, reportCount);
            this.FullGcReports.Add(pr, isKeyFrame, reportCount);

            // Captures the totals of report times, GC indices and full GC indices once per frame,
            // and every type and summary entry in the frame applies the same snapshot.
            TotalTypeMemoryCounters totals = new TotalTypeMemoryCounters(
                this.AccumulatedReportTimes.TotalCount,
                this.GcReportIndices.TotalCount,
                this.FullGcReportIndices.TotalCount);

            int count = pr.ReadInt32();
            // On a non-keyframe the existing type dictionary is discarded, so every entry in the
            // frame is created anew and the owner is notified for each one again.
            if (!isKeyFrame)
            {
                this.typeEntries = new Dictionary<TypeInfoKey<ulong>, RealTimeTypeEntry>(count);
            }

            FullRealTimeData rootData = this.Owner;
            for (int i = 0; i < count; i++)
            {
                // Each type record begins with the type id followed by its metadata token,
                // matching the two values Write emits before an entry's deltas.
                ManagedTypeId typeId = new ManagedTypeId(pr.ReadUInt32());
                uint metadataToken = pr.ReadUInt32();
                ManagedTypeDefinition assemblyDataSetEntry = process.GetTypeDefinition(this.Runtime, metadataToken);

                var key = new TypeInfoKey<ulong>(typeId, metadataToken);
                RealTimeTypeEntry typeData;
                // New entries are built and registered with the owner only once per key; later
                // frames with the same key only add data to the existing entry.
                if (!this.typeEntries.TryGetValue(key, out typeData))
                {
                    ManagedType type = process.GetManagedType(typeId);
                    if (type == null)
                    {
                        // Without an assembly collection there is nowhere to record a placeholder
                        // type, so an unknown id is treated as corrupt input.
                        if (assemblies != null)
                        {
                            type = process.AddUnitializedManagedType(typeId);
                            assemblies.UninitializedTypeIds.Add(typeId);
                        }
                        else
                        {
                            throw new IOException("Unknown real-time typeId.");
                        }
                    }

                    typeData = new RealTimeTypeEntry(assemblyDataSetEntry, type);
                    this.typeEntries.Add(key, typeData);

                    if (assemblies != null)
                    {
                        assemblies.InstanceSetEntries.Add(typeData);
                    }

                    // The owner is notified after the entry is in the dictionary, so a handler can
                    // already find it there.
                    rootData.OnRealTimeTypeEntryCreated(typeData);
                }

                // The entry reads its own payload from the stream here, so the reader stays
                // aligned only if every entry consumes exactly what Write produced for it.
                typeData.Add(pr, isKeyFrame, reportCount);
                typeData.ApplyReportCounters(totals);

                // Raised for every type record in the frame, whether the entry was new or
                // existing.
                Owner.OnTypeUpdated(typeData.Type);
            }

            // Read the type summary data
            int count2 = pr.ReadInt32();
            // Summaries follow the same rule as type entries: a non-keyframe replaces the
            // dictionary.
            if (!isKeyFrame)
            {
                summaryEntries = new Dictionary<uint, RealTimeTypeSummaryEntry>(count2);
            }

            for (int i = 0; i < count2; i++)
            {
                uint metadataToken = pr.ReadUInt32();
                ManagedTypeDefinition assemblyDataSetEntry = process.GetTypeDefinition(this.Runtime, metadataToken);

                RealTimeTypeSummaryEntry summaryEntry;
                // A summary entry is looked up by token only, so a token that appears twice in one
                // frame updates one entry twice.
                if (!this.summaryEntries.TryGetValue(metadataToken, out summaryEntry))
                {
                    summaryEntry = new RealTimeTypeSummaryEntry(assemblyDataSetEntry);
                    this.summaryEntries.Add(metadataToken, summaryEntry);
                    this.Owner.OnRealTimeTypeSummaryEntryCreated(summaryEntry);
                }

                summaryEntry.UpdateData(pr, isKeyFrame, reportCount);
                summaryEntry.ApplyReportCounters(totals);
            }

            // Totals are rebuilt from scratch after the whole frame is applied rather than
            // adjusted per record.
            UpdateTypeCounters();
        }

        /// <summary>
        /// Recomputes the four aggregate counters from the current entries. Extended type entries,
        /// every summary and the runtime entry go to heap and fixed. Other type entries go to
        /// non-heap and referenced.
        /// </summary>
        private void UpdateTypeCounters()
        {
            this.heapCounter = 0;
            this.fixedCounter = 0;

            this.nonHeapCounter = 0;
            this.referencedCounter = 0;
            foreach (var typeInstance in this.typeEntries.Values)
            {
                if (this.Owner.IsExtendedType(typeInstance))
                {
                    this.heapCounter += typeInstance.Counter;
                    this.fixedCounter += typeInstance.FixedCounter;
                }
                else
                {
                    this.nonHeapCounter += typeInstance.Counter;
                    this.referencedCounter += typeInstance.FixedCounter;
                }
            }

            // Summaries are always added to the heap side, never split by IsExtendedType.
            foreach (var summaryEntry in this.summaryEntries.Values)
            {
                this.heapCounter += summaryEntry.Counter;
                this.fixedCounter += summaryEntry.FixedCounter;
            }

            this.heapCounter += this.RuntimeEntry.Counter;
            this.fixedCounter += this.RuntimeEntry.FixedCounter;
        }

        /// <summary>
        /// Searches the specified buffer for the largest index of a value less than the specified value.
        /// </summary>
        /// <returns>If found, then the index following the found value. Otherwise, the linear index base.</returns>
        internal static int GetIndex(HistoryBuffer<int> buffer, int searchValue)
        {
            // The buffer is expanded up to searchValue before scanning, so the scan runs over the
            // buffer as it is after that expansion.
            buffer.ExpandLinearTotalCount(searchValue);
            // Scans from the newest index down to the linear base. For example, values 2, 5 and 9
            // at indices 0 to 2 with base 0 and searchValue 6: 9 fails, 5 passes, so the result is
            // 2, the count of entries below 6.
            for (int linearIndexBase = buffer.LinearIndexBase, i = buffer.TotalCount - 1; i >= linearIndexBase; --i)
            {
                if (buffer[i] < searchValue)
                {
                    return i + 1;
                }
            }

            // When no value lies below searchValue, the result is the base itself, meaning no GC
            // report precedes that report index.
            return buffer.LinearIndexBase;
        }

        /// <summary>
        /// Converts a report index into a totals snapshot by finding how many GC and full GC
        /// reports occurred before that index.
        /// </summary>
        private TotalTypeMemoryCounters GetCounters(int reportIndex)
        {
            // Load base values
            int gcReportIndex = GetIndex(this.GcReportIndices, reportIndex);
            int fullGcReportIndex = GetIndex(this.FullGcReportIndices, reportIndex);

            return new TotalTypeMemoryCounters(reportIndex, gcReportIndex, fullGcReportIndex);
        }

        /// <summary>
        /// On a keyframe, only type entries whose type id appears in referencedTypes are written,
        /// each with counters taken at its referenced report index. Otherwise every type entry is
        /// written with null counters. Summary entries are always all written.
        /// </summary>
        internal void Write(
            BinaryWriter bw,
            bool isKeyFrame,
            int count,
            IDictionary<ManagedTypeId, int> referencedTypes)
        {
            TotalTypeMemoryCounters totals = null;
            int gcReportIndex;
            int fullGcReportIndex;
            // Only keyframes compute totals; on non-keyframes totals stays null and the GC buffers
            // are written from index 0.
            if (isKeyFrame)
            {
                totals = GetCounters(count);
                gcReportIndex = totals.GcReportCount;
                fullGcReportIndex = totals.FullGcReportCount;
            }
            else
            {
                gcReportIndex = 0;
                fullGcReportIndex = 0;
            }

            // Write order must match the read order in AddTypeData: indices, report times, GC
            // reports, entries, summaries.
            this.GcReportIndices.Write(bw, isKeyFrame, gcReportIndex);
            this.FullGcReportIndices.Write(bw, isKeyFrame, fullGcReportIndex);

            int reportCount = count;
            // A count one past the linear base is pulled back by one. For example, base 9 and
            // count 10 writes report times up to 9.
            if (reportCount == this.AccumulatedReportTimes.LinearIndexBase + 1)
            {
                reportCount--;
            }

            this.AccumulatedReportTimes.Write(bw, isKeyFrame, reportCount);

            this.GcReports.Write(bw, isKeyFrame, gcReportIndex);
            this.FullGcReports.Write(bw, isKeyFrame, fullGcReportIndex);

            Dictionary<ManagedTypeId, TotalTypeMemoryCounters> referencedCounters = null;
            int entryCount;
            // The entry count must equal the number of entries the loop below writes, so on
            // keyframes it comes from GetReferencedCounters, which applies the same type-id test.
            if (isKeyFrame)
            {
                referencedCounters = new Dictionary<ManagedTypeId, TotalTypeMemoryCounters>();
                entryCount = this.GetReferencedCounters(referencedTypes, referencedCounters);
            }
            else
            {
                entryCount = this.typeEntries.Count;
            }

            bw.Write(entryCount);
            if (entryCount > 0)
            {
                // When the count is zero no entry is written, which also covers the case where
                // referencedTypes was null or empty on a keyframe.
                foreach (KeyValuePair<TypeInfoKey<ulong>, RealTimeTypeEntry> pair in this.typeEntries)
                {
                    TotalTypeMemoryCounters counters = null;
                    // Short-circuit: on non-keyframes referencedCounters is null but never
                    // touched, and counters stays null for WriteDeltas.
                    if (!isKeyFrame || referencedCounters.TryGetValue(pair.Key.TypeId, out counters))
                    {
                        bw.Write(pair.Key.TypeId.Value);
                        bw.Write(pair.Key.MetadataToken);
                        // Type id and token are written before the deltas so AddTypeData can
                        // rebuild the same key.
                        pair.Value.WriteDeltas(bw, counters);
                    }
                }
            }


            int summaryCount = this.summaryEntries.Count;
            bw.Write(summaryCount);
            foreach (var pair in this.summaryEntries)
            {
                bw.Write(pair.Key);
                // Summary entries receive the keyframe totals, or null on non-keyframes.
                pair.Value.Write(bw, totals);
            }
        }

        /// <summary>
        /// Fills referencedCounters with a totals snapshot per referenced type id and returns how
        /// many type entries will be written. One type id with entries under several tokens is
        /// counted once per entry.
        /// </summary>
        private int GetReferencedCounters(
            IDictionary<ManagedTypeId, int> referencedTypes,
            Dictionary<ManagedTypeId, TotalTypeMemoryCounters> referencedCounters)
        {
            int size = 0;
            // A null or empty map yields 0 and leaves referencedCounters empty, so no type entry
            // is written.
            if (referencedTypes != null && referencedTypes.Count > 0)
            {
                foreach (KeyValuePair<ManagedTypeId, int> pair in referencedTypes)
                {
                    TotalTypeMemoryCounters counters = this.GetCounters(pair.Value);
                    referencedCounters.Add(pair.Key, counters);
                }

                foreach (KeyValuePair<TypeInfoKey<ulong>, RealTimeTypeEntry> pair in this.typeEntries)
                {
                    TotalTypeMemoryCounters counters;
                    if (referencedCounters.TryGetValue(pair.Key.TypeId, out counters))
                    {
                        size++;
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Gets the managed runtime owner of this value.
        /// </summary>
        /// <value>The runtime owner of this value.</value>
        public Runtime.ManagedRuntime Runtime { get; }

        /// <summary>
        /// Gets the collection of report times.
        /// </summary>
        /// <value>The accumulated report times.</value>
        public override TimeCollection AccumulatedReportTimes { get; }

        /// <summary>
        /// Gets the GC report indices.
        /// </summary>
        /// <value>The GC report indices.</value>
        public HistoryBuffer<int> GcReportIndices { get; }

        /// <summary>
        /// Gets the full GC report indices.
        /// </summary>
        /// <value>The full GC report indices.</value>
        public HistoryBuffer<int> FullGcReportIndices { get; }

        /// <summary>
        /// Gets the data entry for the <see cref="Runtime" />.
        /// </summary>
        /// <value>The runtime entry.</value>
        public RealTimeRuntimeEntry RuntimeEntry { get; }

        /// <summary>
        /// Gets the GC reports performed by the <see cref="Runtime" />.
        /// </summary>
        /// <value>The runtime GC reports.</value>
        public RealTimeRuntimeGcBuffer GcReports { get; }

        /// <summary>
        /// Gets the full GC reports performed by the <see cref="Runtime" />.
        /// </summary>
        /// <value>The runtime full GC reports.</value>
        public RealTimeRuntimeFullGcBuffer FullGcReports { get; }

        /// <summary>
        /// Notifies the owner before storing the entry, and stores through the indexer, so an
        /// existing entry with the same key is replaced rather than raising.
        /// </summary>
        private void AddKeyframedEntry(RealTimeTypeEntry entry)
        {
            this.Owner.OnRealTimeTypeEntryCreated(entry);
            this.typeEntries[new TypeInfoKey<ulong>(entry.Type.Id, entry.AssemblyDataSetEntry.MetadataToken)] = entry;
        }

        /// <summary>
        /// Seeds the GC buffers with an initial empty report the first time data arrives, unless
        /// the buffer has been reduced, and aligns its index buffer to the last existing report.
        /// Full GC buffers are seeded only on keyframes.
        /// </summary>
        private void UpdateGcBuffers(bool isKeyFrame)
        {
            int reportCount = this.AccumulatedReportTimes.TotalCount;

            // ExpandedCount 0 together with IsReduced false marks a buffer that has never held
            // data, so the seed is added only once.
            if (this.GcReports.ExpandedCount == 0 && !this.GcReports.IsReduced)
            {
                this.GcReports.Add(new AllGcData());
                this.GcReportIndices.ExpandTotalCount(reportCount - 1);
            }

            if (isKeyFrame && this.FullGcReports.ExpandedCount == 0 && !this.FullGcReports.IsReduced)
            {
                this.FullGcReports.Add(0);
                this.FullGcReportIndices.ExpandTotalCount(reportCount - 1);
            }
        }

        /// <summary>
        /// Folds one active-session report in: seed GC buffers, record old counts, append the
        /// report time, apply each type report, append GC data, then refresh every type entry, its
        /// summary, and the aggregate counters. The old counts are taken before expansion so new
        /// entries and GC counters start at the pre-report position.
        /// </summary>
        internal void ApplyActiveSessionReport(AllTypesMemoryReport memReport, List<RealTimeInstanceSetEntry> instanceSetEntries)
        {
            System.TimeSpan reportDate = memReport.ReportTime;
            // Convert to UI time
            double time = reportDate.TotalSeconds;

            bool isKeyFrame = (memReport.Flags & AllTypesReportFlags.Keyframe) != 0;
            // Seeding happens before the old counts are captured, so the captured counts include
            // the seed.
            this.UpdateGcBuffers(isKeyFrame);

            int oldAccCount = this.AccumulatedReportTimes.TotalCount;
            int oldGcCount = this.GcReportIndices.TotalCount;
            int oldFullGcCount = this.FullGcReportIndices.TotalCount;

            // Appends this report's time; accumulatedTotalCount afterwards marks how far every
            // entry's delta buffer should reach.
            this.AccumulatedReportTimes.ExpandLinearTotalCount(time);
            int accumulatedTotalCount = this.AccumulatedReportTimes.TotalCount;

            for (int i = 0; i < memReport.Reports.Length; i++)
            {
                TypeMemoryReport report = memReport.Reports[i];
                ManagedTypeId typeId = report.TypeId;
                uint metadataToken = report.MetadataToken;
                var key = new TypeInfoKey<ulong>(typeId, metadataToken);
                RealTimeTypeEntry entry;
                // A type first seen here is created at position oldAccCount and added to the
                // caller's list so the caller can react to new entries.
                if (!this.typeEntries.TryGetValue(key, out entry))
                {
                    ManagedType type = Owner.Process.GetManagedType(typeId);
                    ManagedTypeDefinition assemblyDataSetEntry = Owner.Process.GetTypeDefinition(this.Runtime, metadataToken);
                    entry = new RealTimeTypeEntry(type, oldAccCount, assemblyDataSetEntry);
                    instanceSetEntries.Add(entry);
                    this.AddKeyframedEntry(entry);
                }
                // The report is passed by reference, and the GC count counters are applied after
                // it so they use the freshly applied report values.
                entry.ApplyReport(ref report);
                entry.ApplyGcCountCounters(ref report, oldGcCount);

                // Full GC counters change only on keyframes, matching when FullGcReports grows
                // below.
                if (isKeyFrame)
                {
                    entry.ApplyFullGcCountCounters(ref report, oldFullGcCount);
                }
            }

            // The GC index buffer is expanded before the GC data is added, so the new GC report
            // lines up with the report position oldAccCount.
            this.GcReportIndices.ExpandTotalCount(oldAccCount);
            this.GcReports.Add(memReport.GcData);

            if (isKeyFrame)
            {
                this.FullGcReportIndices.ExpandTotalCount(oldAccCount);
                this.FullGcReports.Add(memReport.GcData.FullGcCount);
            }

            // Reset some counters
            this.heapCounter = 0;
            // The aggregates are rebuilt fully from the entries below rather than adjusted by
            // differences.
            this.fixedCounter = 0;
            this.nonHeapCounter = 0;
            this.referencedCounter = 0;

            // Apply new data to existing type entries
            foreach (var entry in this.typeEntries.Values)
            {
                // Entries not reached by this report still have delta buffers shorter than the new
                // total, so they are advanced here; entries already at the total are skipped so
                // they are not advanced twice.
                if (entry.DeltaBuffer.ExpandedTotalCount < accumulatedTotalCount)
                {
                    entry.UpdateDeltas();
                    entry.ApplyGcCounters(oldGcCount);

                    if (isKeyFrame)
                    {
                        entry.ApplyFullGcCounters(oldFullGcCount);
                    }
                }
                else
                {
                    // This type is already updated as it's new.
                }


                // A summary created here starts at oldAccCount, the same position as type entries
                // created by this report.
                RealTimeTypeSummaryEntry summaryEntry = this.GetSummaryEntry(oldAccCount, entry.AssemblyDataSetEntry);

                summaryEntry.ApplyTypeEntryReference(entry);
                summaryEntry.ApplyTypeEntryCounter(entry);
                if (isKeyFrame)
                {
                    summaryEntry.ApplyTypeEntryFullGcCounter(entry);
                }

                // This split matches UpdateTypeCounters: extended entries add to heap and fixed,
                // others to non-heap and referenced.
                if (this.Owner.IsExtendedType(entry))
                {
                    this.heapCounter += entry.Counter;
                    this.fixedCounter += entry.FixedCounter;
                }
                else
                {
                    this.nonHeapCounter += entry.Counter;
                    this.referencedCounter += entry.FixedCounter;
                }
            }

            // Apply new data to type summaries
            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                // Summaries update after all type entries have been applied to them, so their
                // counters include every type referenced in this pass.
                summaryEntry.UpdateCounter();

                summaryEntry.ApplyGcDataCounters(oldGcCount);
                if (isKeyFrame)
                {
                    summaryEntry.ApplyFullGcDataCounters(oldFullGcCount);
                }

                this.heapCounter += summaryEntry.Counter;
                this.fixedCounter += summaryEntry.FixedCounter;
            }

            // The runtime entry's counters are added last, completing the heap totals.
            this.heapCounter += this.RuntimeEntry.Counter;
            this.fixedCounter += this.RuntimeEntry.FixedCounter;
        }

        /// <summary>
        /// Same flow as the active case, but with an instance report: there are no GC buffers or GC
        /// counters, each type definition is built through the owner, and only reference data is
        /// applied to summaries.
        /// </summary>
        internal void ApplyPassiveSessionReport(AllTypesInstanceReport memReport, List<RealTimeInstanceSetEntry> instanceSetEntries)
        {
            System.TimeSpan reportDate = memReport.ReportTime;
            // Convert to UI time
            double time = reportDate.TotalSeconds;

            // Captured before the time is appended, so new entries and summaries start at the
            // pre-report position.
            int oldAccCount = this.AccumulatedReportTimes.TotalCount;

            this.AccumulatedReportTimes.ExpandLinearTotalCount(time);
            int accumulatedTotalCount = this.AccumulatedReportTimes.TotalCount;

            for (int i = 0; i < memReport.Reports.Length; i++)
            {
                TypeInstanceReport report = memReport.Reports[i];
                ManagedTypeId typeId = report.TypeId;
                uint metadataToken =report.MetadataToken;
                // Asks the owner to build the type for this token before the entry lookup, for
                // every report whether or not the entry already exists.
                this.Owner.BuildType(metadataToken);

                var key = new TypeInfoKey<ulong>(typeId, metadataToken);
                RealTimeTypeEntry entry;
                if (!this.typeEntries.TryGetValue(key, out entry))
                {
                    ManagedType type = Owner.Process.GetManagedType(typeId);
                    ManagedTypeDefinition assemblyDataSetEntry = Owner.Process.GetTypeDefinition(this.Runtime, metadataToken);
                    entry = new RealTimeTypeEntry(type, oldAccCount, assemblyDataSetEntry);
                    instanceSetEntries.Add(entry);
                    this.AddKeyframedEntry(entry);
                }
                entry.ApplyReport(ref report);
                // Accumulates instance counts across every passive report applied so far.
                this.passiveCounter += report.Count;
            }

            // Reset some counters
            this.heapCounter = 0;
            this.fixedCounter = 0;
            this.nonHeapCounter = 0;
            this.referencedCounter = 0;

            // Apply new data to existing type entries
            foreach (var entry in this.typeEntries.Values)
            {
                // As in the active case, only entries whose delta buffer is behind the new total
                // are advanced.
                if (entry.DeltaBuffer.ExpandedTotalCount < accumulatedTotalCount)
                {
                    entry.UpdateDeltas();
                }


                // Only the type reference is applied to the summary here; no counter or GC data is
                // pushed in the passive case.
                RealTimeTypeSummaryEntry summaryEntry = this.GetSummaryEntry(oldAccCount, entry.AssemblyDataSetEntry);

                summaryEntry.ApplyTypeEntryReference(entry);

                if (this.Owner.IsExtendedType(entry))
                {
                    this.heapCounter += entry.Counter;
                    this.fixedCounter += entry.FixedCounter;
                }
                else
                {
                    this.nonHeapCounter += entry.Counter;
                    this.referencedCounter += entry.FixedCounter;
                }
            }

            // Apply new data to type summaries
            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.UpdateCounter();

                this.heapCounter += summaryEntry.Counter;
                this.fixedCounter += summaryEntry.FixedCounter;
            }

            // Runtime counters are added to the heap side exactly as in the active case.
            this.heapCounter += this.RuntimeEntry.Counter;
            this.fixedCounter += this.RuntimeEntry.FixedCounter;
        }

        /// <summary>
        /// Returns the summary for the definition's metadata token, creating it at reportIndex and
        /// notifying the owner when none exists yet.
        /// </summary>
        private RealTimeTypeSummaryEntry GetSummaryEntry(int reportIndex, ManagedTypeDefinition assemblyDataSetEntry)
        {
            uint metadataToken = assemblyDataSetEntry.MetadataToken;
            RealTimeTypeSummaryEntry summaryEntry;
            if (!this.summaryEntries.TryGetValue(metadataToken, out summaryEntry))
            {
                summaryEntry = new RealTimeTypeSummaryEntry(reportIndex, assemblyDataSetEntry);
                this.summaryEntries.Add(metadataToken, summaryEntry);
                this.Owner.OnRealTimeTypeSummaryEntryCreated(summaryEntry);
            }

            return summaryEntry;
        }

        /// <summary>
        /// Entry count of the heap side, as distinct from HeapSize, which reports fixedCounter.
        /// </summary>
        internal int HeapCounter
        {
            get
            {
                return this.heapCounter;
            }
        }

        /// <summary>
        /// Returns the fixed counter, not heapCounter.
        /// </summary>
        internal override int HeapSize
        {
            get
            {
                return this.fixedCounter;
            }
        }

        internal int NonHeapCounter
        {
            get
            {
                return this.nonHeapCounter;
            }
        }

        /// <summary>
        /// Returns the referenced counter gathered from non-extended type entries.
        /// </summary>
        internal override int NonHeapSize
        {
            get
            {
                return this.referencedCounter;
            }
        }

        /// <summary>
        /// Recomputes only one side: heap true resets fixedCounter and refills it from summaries,
        /// the runtime entry and extended types; heap false resets referencedCounter and refills it
        /// from non-extended types. heapCounter and nonHeapCounter are left unchanged.
        /// </summary>
        internal override void Invalidate(bool heap)
        {
            if (heap)
            {
                this.fixedCounter = 0;
            }
            else
            {
                this.referencedCounter = 0;
            }

            // Summaries and the runtime entry belong only to the heap side, so they are
            // invalidated only when heap is true.
            if (heap)
            {
                foreach (var summaryEntry in this.summaryEntries.Values)
                {
                    summaryEntry.Invalidate();
                    this.fixedCounter += summaryEntry.FixedCounter;
                }

                this.RuntimeEntry.Invalidate();
                this.fixedCounter += this.RuntimeEntry.FixedCounter;
            }

            foreach (var typeEntry in this.typeEntries.Values)
            {
                // Comparing the boolean to heap selects extended types for the heap pass and
                // non-extended types for the other pass.
                if (this.Owner.IsExtendedType(typeEntry) == heap)
                {
                    typeEntry.Invalidate();

                    if (heap)
                    {
                        this.fixedCounter += typeEntry.FixedCounter;
                    }
                    else
                    {
                        this.referencedCounter += typeEntry.FixedCounter;
                    }
                }
            }
        }

        /// <summary>
        /// Restricts the data to a report range: bases move forward to firstCounter, and extended
        /// entries, summaries and the runtime entry start at firstCounter. Non-extended entries are
        /// set at lastCounter with GC indices just past the range.
        /// </summary>
        internal override void Initialize(int firstCounter, int lastCounter)
        {
            this.fixedCounter = 0;
            this.referencedCounter = 0;

            // The report-time base only moves forward, never back.
            if (firstCounter > this.AccumulatedReportTimes.LinearIndexBase)
            {
                this.AccumulatedReportTimes.LinearIndexBase = firstCounter;
            }

            // Advances the GC index base past every GC report that happened before firstCounter.
            // For example, values 1, 4, 7, 12 with firstCounter 5 leave gcIndex at 2.
            int gcIndex = this.GcReportIndices.LinearIndexBase;
            while (this.GcReportIndices.Count > 0 && this.GcReportIndices[gcIndex] < firstCounter)
            {
                ++gcIndex;
                this.GcReportIndices.LinearIndexBase = gcIndex;
            }

            // Counts GC reports before lastCounter starting from the new base. With the same
            // values and lastCounter 10, the end index becomes 3.
            int gcIndexLinearTotalEnd = this.GcReportIndices.LinearIndexBase;
            while (gcIndexLinearTotalEnd < this.GcReportIndices.TotalCount &&
                this.GcReportIndices[gcIndexLinearTotalEnd] < lastCounter)
            {
                ++gcIndexLinearTotalEnd;
            }

            // Same forward move for full GC indices, using firstCounter.
            int fullGcIndex = this.FullGcReportIndices.LinearIndexBase;
            while (this.FullGcReportIndices.Count > 0 && this.FullGcReportIndices[fullGcIndex] < firstCounter)
            {
                ++fullGcIndex;
                this.FullGcReportIndices.LinearIndexBase = fullGcIndex;
            }

            int fullGcIndexLinearTotalEnd = this.FullGcReportIndices.LinearIndexBase;
            while (fullGcIndexLinearTotalEnd < this.FullGcReportIndices.TotalCount &&
                this.FullGcReportIndices[fullGcIndexLinearTotalEnd] < lastCounter)
            {
                ++fullGcIndexLinearTotalEnd;
            }

            // The runtime entry and summaries start from firstCounter and the adjusted GC bases,
            // and their fixed counters go to the heap side.
            this.RuntimeEntry.InitializeRange(firstCounter, gcIndex, fullGcIndex);
            this.fixedCounter += this.RuntimeEntry.FixedCounter;

            foreach (var summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.InitializeRange(firstCounter, gcIndex, fullGcIndex);
                this.fixedCounter += summaryEntry.FixedCounter;
            }

            foreach (var typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.IsExtendedType(typeEntry))
                {
                    typeEntry.InitializeRange(firstCounter, gcIndex, fullGcIndex);
                    this.fixedCounter += typeEntry.FixedCounter;
                }
                else
                {
                    // Non-extended entries are initialized at lastCounter with the end indices,
                    // and their fixed counter goes to referencedCounter.
                    typeEntry.InitializeRange(lastCounter, gcIndexLinearTotalEnd, fullGcIndexLinearTotalEnd);
                    this.referencedCounter += typeEntry.FixedCounter;
                }
            }
        }
        
        /// <summary>
        /// Returns the dictionary's live values view; a non-keyframe frame in AddTypeData replaces
        /// the dictionary, so a view taken earlier no longer tracks current entries.
        /// </summary>
        public ICollection<RealTimeTypeEntry> TypeEntries
        {
            get
            {
                return this.typeEntries.Values;
            }
        }

        /// <summary>
        /// Live view of the summary dictionary, subject to the same replacement in AddTypeData.
        /// </summary>
        public ICollection<RealTimeTypeSummaryEntry> SummaryEntries
        {
            get
            {
                return this.summaryEntries.Values;
            }
        }
    }
}
