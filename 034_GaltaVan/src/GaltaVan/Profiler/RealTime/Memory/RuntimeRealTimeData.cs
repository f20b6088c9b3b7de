/*
 * Keeps the real-time history of one managed runtime. This covers its own report timeline, one
 * entry per type and kind pair, one summary per kind, GC and full-GC statistic buffers, and index
 * buffers that give the report index of each GC and full-GC item. ApplyTypeSnapshot and
 * ApplyTypeDelta add a report time first. They then update or create entries, pad the entries that
 * were not reported and fold them into summaries; only the snapshot also appends GC items, and
 * full-GC items when its flag is set. ReadReports reads back what WriteData writes, in the same
 * order. For current writes, the index buffers turn a report index into GC and full-GC start
 * positions. SetInitialReportCount must run before any report is added, and Rebase and ResetTotals
 * trim or compact history and recompute the size totals.
 */
namespace GaltaVan.Profiler.RealTime.Memory
{
    using A;
    using SessionFiles;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Runtime;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GaltaVan.IO;

    public class RuntimeRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Every history buffer starts at index base 0. The runtime entry is built from the two GC
        /// buffers created just before it.
        /// </summary>
        internal RuntimeRealTimeData(ProcessRealTimeData owner, ManagedRuntime runtime)
            : base(owner)
        {
            this.runtime = runtime;

            this.report = new TimeCollection(0);

            this.typeEntries = new Dictionary<TypeKey, RealTimeTypeEntry>(1000);
            this.summaryEntries = new Dictionary<uint, RealTimeTypeSummaryEntry>();

            this.gcReports = new RealTimeRuntimeGcBuffer(0);
            this.gcReportIndices = new IndicesHistoryBuffer(0);

            this.fullGcReports = new RealTimeRuntimeFullGcBuffer(0);
            this.fullGcReportIndices = new IndicesHistoryBuffer(0);

            this.runtimeEntry = new RealTimeRuntimeEntry(runtime, this.gcReports, this.fullGcReports);
        }

        /// <summary>
        /// Only valid while the timeline is empty. It moves the base so that the single time 0
        /// added here sits at linear index initialReportCount - 1; for example, 3 puts it at index
        /// 2.
        /// </summary>
        internal void SetInitialReportCount(int initialReportCount)
        {
            if (this.report.Count != 0)
            {
                throw new ArgumentException("Cannot initialize initial report count when real-time data has been added.");
            }

            this.report.LinearIndexBase = initialReportCount - 1;

            // Sets the time of index -1, so the first report is at time 0. 
            this.report.Add(0d);

        }


        /// <summary>
        /// The read order is GC indices, full-GC indices, report times, GC stats, full-GC stats,
        /// type entries, then summaries, which matches WriteData. When current is false, the type
        /// and summary maps are replaced rather than extended.
        /// </summary>
        internal void ReadReports(BufferReader reader, bool current, int index, ReportChanges scanResult)
        {
            ProfiledProcess process = this.Owner.Process;

            this.gcReportIndices.Read(reader, current, index);
            this.fullGcReportIndices.Read(reader, current, index);
            this.report.Read(reader, current, index);
            this.gcReports.Read(reader, current, index);
            this.fullGcReports.Read(reader, current, index);

            // Built only after the five buffers are read, so the counts it carries already include
            // this read. Each entry and summary then gets its item counts aligned to them.
            AnalysisSummaryEntry indices = new AnalysisSummaryEntry(this.AccumulatedReportTimes.TotalCount, this.GcReportIndices.TotalCount,
                this.FullGcReportIndices.TotalCount);

            int size = reader.ReadInt32();
            if (!current)
            {
                this.typeEntries = new Dictionary<TypeKey, RealTimeTypeEntry>(size);
            }

            var fullData = this.Owner;
            for (int i = 0; i < size; i++)
            {
                var typeId = new ManagedTypeId(reader.ReadUInt32());
                uint kindId = reader.ReadUInt32();
                // Kinds are resolved against this runtime, unlike the null runtime used for
                // unmanaged resources.
                ResourceDescriptor kind = process.GetResourceDescriptor(this.runtime, kindId);

                TypeKey key = new TypeKey(typeId, kindId);
                RealTimeTypeEntry entry;

                if (!this.typeEntries.TryGetValue(key, out entry))
                {
                    var type = process.GetManagedType(typeId);
                    // An unknown type id is tolerated only while scanning. It is then added
                    // uninitialized and recorded in scanResult; otherwise reading fails with an
                    // IOException.
                    if (type == null)
                    {
                        if (scanResult != null)
                        {
                            type = process.AddUnitializedManagedType(typeId);
                            scanResult.NewTypeIds.Add(typeId);
                        }
                        else
                        {
                            throw new IOException("Unknown real-time typeId.");
                        }                       
                    }

                    entry = new RealTimeTypeEntry(kind, type);
                    this.typeEntries.Add(key, entry);

                    if (scanResult != null)
                    {
                        scanResult.NewEntries.Add(entry);
                    }

                    fullData.AddInstanceSetEntry(entry);
                }
                entry.SerializeData(reader, current, index);
                entry.UpdateItemCounts(indices);

                this.Owner.NoteTypeToUpdate(entry.Type);
            }

            // Read summary data
            int summaryCount = reader.ReadInt32();
            if (!current)
            {
                this.summaryEntries = new Dictionary<uint,RealTimeTypeSummaryEntry>(summaryCount);
            }

            for (int s = 0; s < summaryCount; s++)
            {
                uint kindId = reader.ReadUInt32();
                ResourceDescriptor kind = process.GetResourceDescriptor(this.runtime, kindId);
                RealTimeTypeSummaryEntry summaryEntry;
                if (!this.summaryEntries.TryGetValue(kindId, out summaryEntry))
                {
                    summaryEntry = new RealTimeTypeSummaryEntry(kind);
                    this.summaryEntries.Add(kindId, summaryEntry);
                    this.Owner.AddTypeSummaryEntry(summaryEntry);
                }

                summaryEntry.SerializeData(reader, current, index);
                summaryEntry.UpdateItemCoutns(indices);
            }

            this.UpdateCurrentStats();
        }

        /// <summary>
        /// Rebuilds all four totals from scratch. Summaries and the runtime entry always count as
        /// active.
        /// </summary>
        void UpdateCurrentStats()
        {
            this.ownedSum = 0;
            this.activeTotal = 0;
            this.inactiveSum = 0;
            this.inactiveTotal = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.IsActiveEntry(typeEntry))
                {
                    this.ownedSum += typeEntry.CompressedSize;
                    this.activeTotal += typeEntry.ExpandedSize;
                }
                else
                {
                    this.inactiveSum += typeEntry.CompressedSize;
                    this.inactiveTotal += typeEntry.ExpandedSize;
                }
            }

            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                this.ownedSum += summaryEntry.CompressedSize;
                this.activeTotal += summaryEntry.ExpandedSize;
            }

            this.ownedSum += this.runtimeEntry.CompressedSize;
            this.activeTotal += this.runtimeEntry.ExpandedSize;
        }

        /// <summary>
        /// Scans from the newest index toward the base and returns the position just after the
        /// newest value below reportIndex. For example, with base 0 and values 2, 5, 5, 9, a
        /// reportIndex of 5 returns 1. If no value is below reportIndex, or the buffer is empty,
        /// the base is returned.
        /// </summary>
        internal static int FindStartIndex(HistoryBuffer<int> buffer, int reportIndex)
        {
            // The decompiled code first called an unnamed buffer method (W) here; no version of the
            // buffer declares it, and the rule above holds without it.
            int min = buffer.LinearIndexBase;
            for (int i = buffer.TotalCount - 1; i >= min; i--)
            {
                int tmp = buffer[i];
                if (tmp < reportIndex)
                {
                    return i + 1;
                }
            }

            return buffer.LinearIndexBase;
        }

        /// <summary>
        /// Gives the report index together with the first GC and full-GC positions at or after it,
        /// which WriteData reads back through the entry's properties.
        /// </summary>
        AnalysisSummaryEntry GetIntermeditateSummaryInfo(int fromIndex)
        {
            int gcReportIndex = FindStartIndex(this.gcReportIndices, fromIndex);
            int fullGcReportIndex = FindStartIndex(this.fullGcReportIndices, fromIndex);

            return new AnalysisSummaryEntry(fromIndex, gcReportIndex, fullGcReportIndex);
        }


        /// <summary>
        /// A current write starts the GC and full-GC buffers at the positions found for
        /// reportIndex, while a non-current write starts them at 0. Types are written only when an
        /// active index exists for them, and summaries always get the shared indices; both are null
        /// when not current.
        /// </summary>
        internal void WriteData(BinaryWriter writer, bool current, int reportIndex, IDictionary<ManagedTypeId, int> activeIndices)
        {
            AnalysisSummaryEntry indices = null;
            int gcReportIndex;
            int fullGcReportIndex;
            if (current)
            {
                indices = GetIntermeditateSummaryInfo(reportIndex);
                gcReportIndex = indices.FinalizationBufferItemCount;
                fullGcReportIndex = indices.FullGcItemCount;
            }
            else
            {
                gcReportIndex = 0;
                fullGcReportIndex = 0;
            }

            this.gcReportIndices.Write(writer, current, gcReportIndex);
            this.fullGcReportIndices.Write(writer, current, fullGcReportIndex);

            // When reportIndex is one past the report base, the write starts at the base slot
            // instead. For example, with base 2, reportIndex 3 writes report times from 2.
            int damagedReportIndex = reportIndex;
            if (damagedReportIndex == this.report.LinearIndexBase + 1)
            {
                damagedReportIndex--;
            }
            this.report.Write(writer, current, damagedReportIndex);
            this.gcReports.Write(writer, current, gcReportIndex);
            this.fullGcReports.Write(writer, current, fullGcReportIndex);

            // Stays null when not current; the short-circuit in the loop below then never touches
            // it.
            Dictionary<ManagedTypeId, AnalysisSummaryEntry> typeIndices = null;

            int typeCount;
            if (current)
            {
                typeIndices = new Dictionary<ManagedTypeId, AnalysisSummaryEntry>();
                typeCount = this.WriteTypeIndices(activeIndices, typeIndices);
            }
            else
            {
                typeCount = this.typeEntries.Count;
            }
            writer.Write(typeCount);


            if (typeCount > 0)
            {
                foreach (var pair in this.typeEntries)
                {
                    AnalysisSummaryEntry typeIndicies = null;
                    // When current is false, every entry is written and SerializeLastItem receives
                    // null indices.
                    if (!current || typeIndices.TryGetValue(pair.Key.TypeId, out typeIndicies))
                    {
                        writer.Write(pair.Key.TypeId.ToUInt32());
                        writer.Write(pair.Key.KindId);
                        pair.Value.SerializeLastItem(writer, typeIndicies);
                    }
                }
            }

            int typeSummaryCount = this.summaryEntries.Count;

            writer.Write(typeSummaryCount);

            foreach (var summary in this.summaryEntries)
            {
                writer.Write(summary.Key);
                summary.Value.SerializeLastItem(writer, indices);
            }
        }

        /// <summary>
        /// Computes start indices for each active type id from its report index, then counts type
        /// entries whose TypeId has indices. The result counts entries, not ids: an id with two
        /// kinds counts twice, and an id with no entry counts zero. This is the same test the write
        /// loop uses, so the count matches what is written. A null or empty map yields 0 and leaves
        /// typeIndices empty.
        /// </summary>
        int WriteTypeIndices(IDictionary<ManagedTypeId, int> activeIndices, Dictionary<ManagedTypeId, AnalysisSummaryEntry> typeIndices)
        {
            int typeCount = 0;
            if (activeIndices != null && activeIndices.Count > 0)
            {
                foreach(var pair in activeIndices)
                {
                    var indices = this.GetIntermeditateSummaryInfo(pair.Value);
                    typeIndices.Add(pair.Key, indices);
                }

                AnalysisSummaryEntry typeIndexValue;
                foreach (var pair in this.typeEntries)
                {
                    if (typeIndices.TryGetValue(pair.Key.TypeId, out typeIndexValue))
                    {
                        typeCount++;
                    }
                }
            }
            return typeCount;
        }

        public ManagedRuntime Runtime { get => this.runtime; }

        /// <summary>
        /// Unlike the resource history, the runtime keeps its own report timeline.
        /// </summary>
        public override TimeCollection AccumulatedReportTimes
        {
            get { return this.report; }
        }

        public HistoryBuffer<int> GcReportIndices { get => this.gcReportIndices; }
        public HistoryBuffer<int> FullGcReportIndices { get => this.fullGcReportIndices; }

        public RealTimeRuntimeEntry RuntimeEntry { get => this.runtimeEntry; }
        public RealTimeRuntimeGcBuffer GcReports { get => this.gcReports; }
        public RealTimeRuntimeFullGcBuffer FullGcReports { get => this.fullGcReports; }

        /// <summary>
        /// The indexer replaces any entry already stored under the same key.
        /// </summary>
        void AddTypeEntry(RealTimeTypeEntry typeEntry)
        {
            this.Owner.AddInstanceSetEntry(typeEntry);
            this.typeEntries[new TypeKey(typeEntry.Type.Id, ((RealTimeDataEntry)typeEntry).ResourceKind.KindId)] = typeEntry;
        }

        /// <summary>
        /// If a GC buffer has no expanded items and has not been reduced, a placeholder is put
        /// first. That is a notification with Generation -1, or the value 0 for full GC, tied to
        /// report totalCount - 1. It must run before the new report time is added, so that index
        /// names the last existing report; full GC is seeded only when full is true.
        /// </summary>
        void PrepareGcStatsUpdate(bool full)
        {
            int totalCount = this.report.TotalCount;

            if (this.gcReports.ExpandedCount == 0 && !this.gcReports.IsReduced)
            {
                this.gcReports.AddRuntimeStatsNotification(this.gcReports.ExpandedTotalCount, new RuntimeStatsNotification { Generation = -1 });
                this.gcReportIndices.Add(totalCount - 1);
            }

            if (full && this.fullGcReports.ExpandedCount == 0 && !this.fullGcReports.IsReduced)
            {
                this.fullGcReports.AddItem(this.fullGcReports.ExpandedTotalCount, 0);
                this.fullGcReportIndices.Add(totalCount - 1);
            }
        }

        ManagedRuntime runtime;
        TimeCollection report;
        Dictionary<TypeKey, RealTimeTypeEntry> typeEntries;
        Dictionary<uint, RealTimeTypeSummaryEntry> summaryEntries;
        RealTimeRuntimeGcBuffer gcReports;
        IndicesHistoryBuffer gcReportIndices;
        RealTimeRuntimeFullGcBuffer fullGcReports;
        IndicesHistoryBuffer fullGcReportIndices;
        RealTimeRuntimeEntry runtimeEntry;
        /// <summary>
        /// Sum of AllocCount over every entry of every delta report applied so far.
        /// </summary>
        long accumulatedAllocCount;

        /// <summary>
        /// ownedSum and inactiveSum add up CompressedSize, and activeTotal and inactiveTotal add up
        /// ExpandedSize, split by Owner.IsActiveEntry.
        /// </summary>
        int ownedSum;
        int activeTotal;
        int inactiveSum;
        int inactiveTotal;

        /// <summary>
        /// Applies a full type snapshot. Every listed type gets an instant update and a GC item,
        /// plus a full-GC item when the snapshot carries heap information. Unlisted types are
        /// padded, and summaries and totals are rebuilt.
        /// </summary>
        internal void ApplyTypeSnapshot(TypeSnapshot snapshot, List<RealTimeInstanceSetEntry> newEntries)
        {
            TimeSpan reportTime = snapshot.Time;
            double reportTimeSeconds = reportTime.TotalSeconds;

            // ReportFlags.t decides whether this snapshot also records full-GC data.
            bool hasHeapInformation = (snapshot.Flags & ReportFlags.t) != 0;

            this.PrepareGcStatsUpdate(hasHeapInformation);

            // Captured before anything is appended. previousTotalCount becomes the linear index of
            // the report added below, and the two GC counts are the positions the new GC and
            // full-GC items take.
            int previousTotalCount = this.report.TotalCount;
            int gcReportTotalCount = this.gcReportIndices.TotalCount;
            int fullGcReportTotalCount = this.fullGcReportIndices.TotalCount;

            this.report.Add(reportTimeSeconds);

            int report_index = this.report.TotalCount;

            int typeCount = snapshot.Entries.Length;
            for (int t = 0; t < typeCount; t++)
            {
                var typeInfo = snapshot.Entries[t];
                var typeId = typeInfo.TypeId;
                uint kindId = typeInfo.KindId;
                RealTimeTypeEntry typeEntry;
                if (!this.typeEntries.TryGetValue(new TypeKey(typeId, kindId), out typeEntry))
                {
                    var type = this.Owner.Process.GetManagedType(typeId);
                    var resourceKind = this.Owner.Process.GetResourceDescriptor(this.runtime, kindId);
                    // A new entry starts at the new report's index, so it has no history before
                    // this snapshot.
                    typeEntry = new RealTimeTypeEntry(type, previousTotalCount, resourceKind);
                    newEntries.Add(typeEntry);
                    this.AddTypeEntry(typeEntry);
                }

                typeEntry.IncorporateInstantUpdate(ref typeInfo);

                typeEntry.AddGcItem(ref typeInfo, gcReportTotalCount);
                if (hasHeapInformation)
                {
                    typeEntry.AddFullGcItem(ref typeInfo, fullGcReportTotalCount);
                }
            }

            // Update time indices
            this.gcReportIndices.Add(previousTotalCount);

            // Update Gc stats
            this.gcReports.AddRuntimeStatsNotification(this.gcReports.ExpandedTotalCount, snapshot.RuntimeStats);
            // The full-GC index buffer records the same report index as the GC one, so both map
            // their k-th item back to this report.
            if (hasHeapInformation)
            {
                this.fullGcReportIndices.Add(previousTotalCount);
                this.fullGcReports.AddItem(this.fullGcReports.ExpandedTotalCount, snapshot.RuntimeStats.ObjectReferencesCount);
            }

            // All four totals are rebuilt below from the entries, the summaries and the runtime
            // entry.
            this.ownedSum = 0;
            this.activeTotal = 0;
            this.inactiveSum = 0;
            this.inactiveTotal = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                // Fill in missing history
                if (typeEntry.DeltaBuffer.ExpandedTotalCount < report_index)
                {
                    // An unreported entry gets its current values repeated for this report. Its GC
                    // item, and its full-GC item when present, are set at the positions captured
                    // before the loop.
                    typeEntry.AddCurrentAggregations();
                    typeEntry.SetFinalization(gcReportTotalCount);
                    if (hasHeapInformation)
                    {
                        typeEntry.SetLatestFullGC(fullGcReportTotalCount);
                    }
                }

                ResourceDescriptor kind = ((RealTimeDataEntry)typeEntry).ResourceKind;

                // Summaries created during this report start at the new report's index.
                RealTimeTypeSummaryEntry typeSummaryEntry = this.GetSummaryEntry(previousTotalCount, kind);
                typeSummaryEntry.IncorporateInstantUpdate(typeEntry);

                typeSummaryEntry.IncorporateGcUpdate(typeEntry);
                if (hasHeapInformation)
                {
                    typeSummaryEntry.IncorporateFullGcUpdate(typeEntry);
                }

                if (this.Owner.IsActiveEntry(typeEntry))
                {
                    this.ownedSum += typeEntry.CompressedSize;
                    this.activeTotal += typeEntry.ExpandedSize;
                }
                else
                {
                    this.inactiveSum += typeEntry.CompressedSize;
                    this.inactiveTotal += typeEntry.ExpandedSize;
                }
            }

            foreach (RealTimeTypeSummaryEntry typeSummaryEntry in this.summaryEntries.Values)
            {
                // Runs only after every entry has been folded in, so each summary adds exactly one
                // aggregate item per buffer for this report.
                typeSummaryEntry.CreateAggregateDeltaBufferItem();
                typeSummaryEntry.CreateAggregateGcBufferItem(gcReportTotalCount);

                if (hasHeapInformation)
                {
                    typeSummaryEntry.CreateAggregateFullGcBufferItem(fullGcReportTotalCount);
                }

                this.ownedSum += typeSummaryEntry.CompressedSize;
                this.activeTotal += typeSummaryEntry.ExpandedSize;
            }

            this.ownedSum += this.runtimeEntry.CompressedSize;
            this.activeTotal += this.runtimeEntry.ExpandedSize;
        }

        internal int OwnedSum { get => this.ownedSum; }

        internal override int ActiveTotal
        {
            get { return this.activeTotal; }
        }

        internal int InactiveSum { get => this.inactiveSum; }

        internal override int InactiveTotal
        {
            get { return this.inactiveTotal; }
        }

        /// <summary>
        /// Applies instant values only; GC buffers and their index buffers are not touched.
        /// Otherwise it follows the same steps as ApplyTypeSnapshot: add the time, update or create
        /// entries, pad, summarize and rebuild totals.
        /// </summary>
        internal void ApplyTypeDelta(TypeDeltaReport snapshot, 
            List<RealTimeInstanceSetEntry> newEntries)
        {
            TimeSpan reportTime = snapshot.Time;
            double reportTimeSeconds = reportTime.TotalSeconds;

            // The count before Add is the index the new report time takes.
            var reportTotalCount = this.report.TotalCount;
            this.report.Add(reportTimeSeconds);
            int newReportTotalCount = this.report.TotalCount;

            int typeCount = snapshot.Entries.Length;
            for (int t = 0; t < typeCount; t++)
            {
                var typeInfo = snapshot.Entries[t];
                var typeId = typeInfo.TypeId;
                uint kindId = typeInfo.KindId;
                this.Owner.NoteResourceIdToUpdate(kindId);
                RealTimeTypeEntry typeEntry;
                if (!this.typeEntries.TryGetValue(new TypeKey(typeId, kindId), out typeEntry))
                {
                    var type = this.Owner.Process.GetManagedType(typeId);
                    var resourceKind = this.Owner.Process.GetResourceDescriptor(this.runtime, kindId);
                    typeEntry = new RealTimeTypeEntry(type, reportTotalCount, resourceKind);
                    newEntries.Add(typeEntry);
                    this.AddTypeEntry(typeEntry);
                }

                typeEntry.IncorporateInstantUpdate(ref typeInfo);

                this.accumulatedAllocCount += typeInfo.AllocCount;
            }

            this.ownedSum = 0;
            this.activeTotal = 0;
            this.inactiveSum = 0;
            this.inactiveTotal = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                // Fill in missing history
                if (typeEntry.DeltaBuffer.ExpandedTotalCount < newReportTotalCount)
                {
                    // Padding here covers only instant data, because a delta report adds no GC
                    // items.
                    typeEntry.AddCurrentAggregations();
                }

                ResourceDescriptor kind = ((RealTimeDataEntry)typeEntry).ResourceKind;

                RealTimeTypeSummaryEntry typeSummaryEntry = this.GetSummaryEntry(reportTotalCount, kind);
                typeSummaryEntry.IncorporateInstantUpdate(typeEntry);

                if (this.Owner.IsActiveEntry(typeEntry))
                {
                    this.ownedSum += typeEntry.CompressedSize;
                    this.activeTotal += typeEntry.ExpandedSize;
                }
                else
                {
                    this.inactiveSum += typeEntry.CompressedSize;
                    this.inactiveTotal += typeEntry.ExpandedSize;
                }
            }

            foreach (RealTimeTypeSummaryEntry typeSummaryEntry in this.summaryEntries.Values)
            {
                typeSummaryEntry.CreateAggregateDeltaBufferItem();

                this.ownedSum += typeSummaryEntry.CompressedSize;
                this.activeTotal += typeSummaryEntry.ExpandedSize;
            }

            this.ownedSum += this.runtimeEntry.CompressedSize;
            this.activeTotal += this.runtimeEntry.ExpandedSize;
        }

        /// <summary>
        /// Creates and registers a summary with the owner the first time a kind id is seen.
        /// </summary>
        RealTimeTypeSummaryEntry GetSummaryEntry(int index, ResourceDescriptor kind)
        {
            uint kindId = kind.KindId;

            RealTimeTypeSummaryEntry summaryEntry;
            if (!this.summaryEntries.TryGetValue(kindId, out summaryEntry))
            {
                summaryEntry = new RealTimeTypeSummaryEntry(index, kind);
                this.summaryEntries.Add(kindId, summaryEntry);
                this.Owner.AddTypeSummaryEntry(summaryEntry);
            }
            return summaryEntry;
        }

        /// <summary>
        /// With finished true, summaries, the runtime entry and active types are compacted and
        /// activeTotal is rebuilt. With finished false, only inactive types are compacted and
        /// inactiveTotal is rebuilt.
        /// </summary>
        internal override void ResetTotals(bool finished)
        {
            if (finished)
            {
                this.activeTotal = 0;
            }
            else
            {
                this.inactiveTotal = 0;
            }

            if (finished)
            {
                foreach (RealTimeTypeSummaryEntry typeSummaryEntry in this.summaryEntries.Values)
                {
                    typeSummaryEntry.Compact();
                    this.activeTotal += typeSummaryEntry.ExpandedSize;
                }

                this.runtimeEntry.Compact();
                this.activeTotal += this.runtimeEntry.ExpandedSize;
            }

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.IsActiveEntry(typeEntry) == finished)
                {
                    typeEntry.Compact();
                    if (finished)
                    {
                        this.activeTotal += typeEntry.ExpandedSize;
                    }
                    else
                    {
                        this.inactiveTotal += typeEntry.ExpandedSize;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the report base forward only, never back. The GC index buffers are then trimmed to
        /// recentIndex, and positions for finishedIndex are found without trimming. Active types,
        /// summaries and the runtime entry are reduced to the recent positions, and inactive types
        /// to the finished ones.
        /// </summary>
        internal override void Rebase(int recentIndex, int finishedIndex)
        {
            this.activeTotal = 0;

            this.inactiveTotal = 0;

            if (recentIndex > this.report.LinearIndexBase)
            {
                // Forget history very far back
                this.report.LinearIndexBase = recentIndex;
            }

            // Drops leading GC items whose report is older than recentIndex. For example, with
            // base 0, values 1, 4, 6 and recentIndex 5, the base ends at 2.
            int recentGcReportIndex = this.gcReportIndices.LinearIndexBase;
            while (this.gcReportIndices.Count > 0 && this.gcReportIndices[recentGcReportIndex] < recentIndex)
            {
                recentGcReportIndex++;
                this.gcReportIndices.LinearIndexBase = recentGcReportIndex;
            }

            // Scans forward from the new base without moving it. In the same example, a
            // finishedIndex of 7 passes 6 and stops at TotalCount, which is 3.
            int finishedGcReportIndex = this.gcReportIndices.LinearIndexBase;
            while (finishedGcReportIndex < this.gcReportIndices.TotalCount && this.gcReportIndices[finishedGcReportIndex] < finishedIndex)
            {
                finishedGcReportIndex++;
            }

            // Same trimming for full-GC items against recentIndex.
            int recentFullGcReportIndex = this.fullGcReportIndices.LinearIndexBase;
            while (this.fullGcReportIndices.Count > 0 && this.fullGcReportIndices[recentFullGcReportIndex] < recentIndex)
            {
                recentFullGcReportIndex++;
                this.fullGcReportIndices.LinearIndexBase = recentFullGcReportIndex;
            }

            int finishedFullGcReportIndex = this.fullGcReportIndices.LinearIndexBase;
            while (finishedFullGcReportIndex < this.fullGcReportIndices.TotalCount && this.fullGcReportIndices[finishedFullGcReportIndex] < finishedIndex)
            {
                finishedFullGcReportIndex++;
            }

            // The runtime entry and summaries always count as active and use the recent positions.
            this.runtimeEntry.Reduce(recentIndex, recentGcReportIndex, recentFullGcReportIndex);
            this.activeTotal += this.runtimeEntry.ExpandedSize;

            foreach (RealTimeTypeSummaryEntry typeSummaryEntry in this.summaryEntries.Values)
            {
                typeSummaryEntry.Reduce(recentIndex, recentGcReportIndex, recentFullGcReportIndex);
                this.activeTotal += typeSummaryEntry.ExpandedSize;
            }

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.IsActiveEntry(typeEntry))
                {
                    typeEntry.Reduce(recentIndex, recentGcReportIndex, recentFullGcReportIndex);
                    this.activeTotal += typeEntry.ExpandedSize;
                }
                else
                {
                    typeEntry.Reduce(finishedIndex, finishedGcReportIndex, finishedFullGcReportIndex);
                    this.inactiveTotal += typeEntry.ExpandedSize;
                }
            }
        }

        public ICollection<RealTimeTypeEntry> TypeEntries
        {
            get { return this.typeEntries.Values; }
        }

        public ICollection<RealTimeTypeSummaryEntry> SummaryEntries
        {
            get { return this.summaryEntries.Values; }
        }
    }
}
