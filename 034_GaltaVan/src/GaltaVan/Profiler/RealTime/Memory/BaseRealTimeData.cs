/*
 * Keeps the real-time memory report history for one managed runtime, plus per-resource history
 * entries. RealTimeResourceEntry wraps a RealTimeResourceDeltaBuffer addressed by linear report
 * index. RealTimeResourceSummaryEntry gathers counters from other entries and flushes them into
 * its own buffer as one item. RuntimeRealTimeData holds several pieces of shared state: the
 * report-time history, GC and full-GC sample buffers with their index histories, type entries
 * keyed by type id and symbol offset, and summary entries keyed by symbol offset. Reports arrive
 * live through ApplyReport or ApplySummaryReport, or from a stream through LoadReport, and go back
 * out through WriteState. After each of these the physical and virtual byte totals are recomputed,
 * and SetWindow and ResetTotalsFor trim the buffers and recount the expanded totals.
 */
namespace GaltaVan.Profiler.RealTime.Memory
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler.Runtime;
    using SessionDownloads;

    using ManagedType = GaltaVan.Metadata.Managed.ManagedType;
    using ManagedTypeId = GaltaVan.Metadata.Managed.ManagedTypeId;
    using UnmanagedResource = GaltaVan.Metadata.Native.UnmanagedResource;

    /// <summary>
    /// An instance-set entry whose whole report history lives in DeltaBuffer; its two sizes are
    /// buffer item counts multiplied by 52.
    /// </summary>
    public class RealTimeResourceEntry : RealTimeInstanceSetEntry
    {
        /// <summary>
        /// Both RealTimeResourceSummaryEntry constructors pass null here, and ReadReport skips
        /// reader.f() when this is null.
        /// </summary>
        private readonly UnmanagedResource unmanagedResource_;

        /// <summary>
        /// Sets the buffer base one below unmanagedResourceOffset and appends an all-zero item at
        /// once, so LastItem already has a value when IsReportDue or ResetToLastItem first read it.
        /// For example, an offset of 5 gives a base of 4.
        /// </summary>
        internal RealTimeResourceEntry(
            UnmanagedResource unmanagedResource,
            int unmanagedResourceOffset,
            ProcessTypeHandle symbol)
            : base(symbol)
        {
            this.unmanagedResource_ = unmanagedResource;
            this.DeltaBuffer = new RealTimeResourceDeltaBuffer(unmanagedResourceOffset - 1);
            this.DeltaBuffer.D(0, 0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Unlike the other constructor, the buffer starts at base 0 with no seeded item.
        /// </summary>
        internal RealTimeResourceEntry(ProcessTypeHandle symbol, UnmanagedResource resource)
            : base(symbol)
        {
            this.unmanagedResource_ = resource;
            this.DeltaBuffer = new RealTimeResourceDeltaBuffer(0);
        }

        /// <summary>
        /// Returns true only when three things hold: ExpandedTotalCount is above
        /// associatedInstanceReportDelta, the buffer has expanded items, and the difference reaches
        /// LastItem.ReportCount. For example, a total of 10 and a delta of 4 give 6, which is due
        /// if the last ReportCount is 5 and not due if it is 7.
        /// </summary>
        internal override bool IsReportDue(int associatedInstanceReportDelta, int linearExpandedAssociatedCountDelta, int linearExpandedAssociatedCountSum)
        {
            int totalTypeReportDelta = this.DeltaBuffer.ExpandedTotalCount - associatedInstanceReportDelta;
            if ((totalTypeReportDelta > 0) && (this.DeltaBuffer.ExpandedCount > 0))
            {
                int totalAssociatedReportDelta = totalTypeReportDelta;

                if( totalAssociatedReportDelta >= this.DeltaBuffer.LastItem.ReportCount )
                {
                    return true;
                }
            }

            return false;
        }

        internal void SetExpandedTotalCount(int impliedReportCount)
        {
            this.DeltaBuffer.ExpandedTotalCount = impliedReportCount;
        }

        /// <summary>
        /// The buffer reads first, and the further reads run only for a report count below 1024.
        /// All of these calls share one reader, so their order decides what each call sees.
        /// </summary>
        internal void ReadReport( ReportReader reader, bool delta, int reportCount)
        {
            this.DeltaBuffer.i( reader, delta, reportCount);

            if( reportCount < 1024 )
            {
                new ReportCursor(reader, reportCount);

                if (this.unmanagedResource_ != null)
                {
                    reader.f();
                }
            }
        }

        internal void WriteReport(BinaryWriter binaryWriter, bool delta, int reportCount)
        {
            // For a delta whose report count is just past the base, the count is lowered by one
            // before writing. With a base of 9 and reportCount 10, the buffer writes with 9.
            // WriteState applies the same adjustment to reportCountHistory.
            if (delta && (reportCount == this.DeltaBuffer.LinearIndexBase + 1))
            {
                reportCount--;
            }

            this.DeltaBuffer.l(binaryWriter, delta, reportCount);
        }

        public UnmanagedResource Resource
        {
            get
            {
                return this.unmanagedResource_;
            }
        }

        /// <summary>
        /// CompressedSize scales the buffer's CompressedCount by 52, while ExpandedByteCount below
        /// scales the buffer's T.
        /// </summary>
        internal override int CompressedSize
        {
            get
            {
                return this.DeltaBuffer.CompressedCount * 52;
            }
        }

        internal override int ExpandedByteCount
        {
            get
            {
                return this.DeltaBuffer.T * 52;
            }
        }

        /// <summary>
        /// The base is only ever raised. A base of 5 stays 5 when linearIndexBase is 3. The
        /// buffer's y step runs either way.
        /// </summary>
        internal override void AdvanceWindow(int linearIndexBase, int nextLinearIndexBase, int nextLinearIndexBase1)
        {
            if (this.DeltaBuffer.LinearIndexBase < linearIndexBase)
            {
                this.DeltaBuffer.LinearIndexBase = linearIndexBase;
            }

            this.DeltaBuffer.y();
        }

        public RealTimeResourceDeltaBuffer DeltaBuffer { get; private set; }

        /// <summary>
        /// Passes the eight counter fields to D in a fixed order; the constructor and
        /// ResetToLastItem call D with the same eight-slot layout.
        /// </summary>
        internal void ApplyResourceDelta(ref ResourceCounters counters)
        {
            this.DeltaBuffer.D(
                counters.i,
                counters.n,
                counters.H,
                counters.y,
                counters.a,
                counters.L,
                counters.u,
                counters.R);
        }

        /// <summary>
        /// Appends an item that repeats the last item's total instance, total byte, associated
        /// instance and associated byte counts, with 0 in the other four slots. RuntimeRealTimeData
        /// calls this for type entries whose ExpandedTotalCount lags behind the current report
        /// count.
        /// </summary>
        internal override void ResetToLastItem()
        {
            RealTimeResourceDeltaBufferItem previousReport = this.DeltaBuffer.LastItem;
            this.DeltaBuffer.D(
                previousReport.TotalInstancesCount,
                previousReport.TotalBytesCount,
                0,
                0,
                previousReport.TotalAssociatedInstancesCount,
                previousReport.TotalAssociatedBytesCount,
                0,
                0);
        }

        /// <summary>
        /// Unlike AdvanceWindow, this sets the base unconditionally, so it can move the base
        /// backwards, and it does not run y.
        /// </summary>
        internal override void SetWindowBase(int linearIndexBase)
        {
            this.DeltaBuffer.LinearIndexBase = linearIndexBase;
        }

        /// <summary>
        /// Runs the same buffer step as AdvanceWindow but leaves the base untouched.
        /// </summary>
        internal override void Compact()
        {
            this.DeltaBuffer.y();
        }
    }

    /// <summary>
    /// A resource entry with no resource, used to combine other entries. Call AccumulateFrom once
    /// per source entry and then FlushDelta once to append the combined item.
    /// </summary>
    public class RealTimeResourceSummaryEntry : RealTimeResourceEntry
    {
        /// <summary>
        /// Built up by AccumulateFrom and reset to default by each FlushDelta, so each flush covers
        /// only what was gathered since the previous one.
        /// </summary>
        private ResourceCounters pendingCounters;

        /// <summary>
        /// counterCount becomes the base constructor's offset, so the buffer base is counterCount -
        /// 1 and it starts with a zero item.
        /// </summary>
        internal RealTimeResourceSummaryEntry(int counterCount, ProcessTypeHandle symbol)
            : base(null, counterCount, symbol)
        {
        }

        internal RealTimeResourceSummaryEntry(ProcessTypeHandle symbol)
            : base(symbol, null)
        {
        }

        /// <summary>
        /// Reads only the source entry's last buffer item, so the source must already hold the item
        /// for the current report.
        /// </summary>
        internal void AccumulateFrom(RealTimeResourceEntry resourceEntry)
        {
            RealTimeResourceDeltaBufferItem deltaItem = resourceEntry.DeltaBuffer.LastItem;
            this.pendingCounters.g(deltaItem);
        }

        /// <summary>
        /// Calling this twice with no AccumulateFrom in between appends a second item built from
        /// default counters.
        /// </summary>
        internal void FlushDelta()
        {
            this.ApplyResourceDelta(ref this.pendingCounters);
            this.pendingCounters = default(ResourceCounters);
        }
    }

    /// <summary>
    /// Per-runtime real-time data. Every buffer here is indexed against the report count kept in
    /// reportCountHistory.
    /// </summary>
    public class RuntimeRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Receives one time in seconds for each applied report; its TotalCount is the linear
        /// report index that the GC index buffers and type entries refer to.
        /// </summary>
        private TimeCollection reportCountHistory;
        /// <summary>
        /// Keyed by type id together with symbol offset, so one managed type seen under two symbol
        /// offsets gets two entries.
        /// </summary>
        private Dictionary<TypeKey, RealTimeTypeEntry> typeEntries;
        /// <summary>
        /// Keyed by symbol offset alone; every type entry with that symbol feeds the same summary
        /// entry.
        /// </summary>
        private Dictionary<uint, RealTimeTypeSummaryEntry> summaryEntries;
        /// <summary>
        /// For each sample in gcReports, gcReportIndexBuffer records the report index it belongs
        /// to. The full-GC pair below works the same way, and FindStartIndex and SetWindow search
        /// these index buffers.
        /// </summary>
        private RealTimeRuntimeGcBuffer gcReports;
        private IndicesHistoryBuffer gcReportIndexBuffer;
        private RealTimeRuntimeFullGcBuffer fullGcReports;
        private IndicesHistoryBuffer fullGcReportIndexBuffer;
        private RealTimeRuntimeEntry runtimeEntry;

        /// <summary>
        /// The physical totals cover type entries for which Owner.a returns true, plus all summary
        /// entries and the runtime entry; the virtual totals cover the remaining type entries. The
        /// clamped totals sum ExpandedByteCount, and the others sum CompressedSize.
        /// </summary>
        private int physicalBytesCount;
        private int physicalClampedBytesCount;
        private int virtualBytesCount;
        private int virtualClampedBytesCount;

        private long summarySampleTotal;

        /// <summary>
        /// Every buffer starts empty at base 0. runtimeEntry is given the same gcReports and
        /// fullGcReports instances that this class fills.
        /// </summary>
        internal RuntimeRealTimeData(FullRealTimeData fullData, ManagedRuntime runtime) : base(fullData)
        {
            this.Runtime = runtime;

            this.reportCountHistory = new TimeCollection(0);

            this.typeEntries = new Dictionary<TypeKey, RealTimeTypeEntry>(1000);
            this.summaryEntries = new Dictionary<uint, RealTimeTypeSummaryEntry>();
            this.gcReports = new RealTimeRuntimeGcBuffer(0);
            this.gcReportIndexBuffer = new IndicesHistoryBuffer(0);
            this.fullGcReports = new RealTimeRuntimeFullGcBuffer(0);
            this.fullGcReportIndexBuffer = new IndicesHistoryBuffer(0);
            this.runtimeEntry = new RealTimeRuntimeEntry(runtime, this.gcReports, this.fullGcReports);
        }

        /// <summary>
        /// Allowed only before any report time exists. Sets the base to offset - 1 and appends a
        /// 0.0 time as the first entry; an offset of 5 gives a base of 4.
        /// </summary>
        internal void InitializeReportCount(int unmanagedResourceOffset)
        {
            if (this.reportCountHistory.Count != 0)
            {
                throw new ArgumentException("Cannot initialize initial report count when real-time data has been added.");
            }
            
		    this.reportCountHistory.LinearIndexBase = unmanagedResourceOffset - 1;
            this.reportCountHistory.e(0.0);
        }

        internal void LoadReport(ReportReader reader, bool delta, int reportCount, NewEntryLog selection)
        {
            ProfiledProcess process = this.Owner.Process;

            // The buffers are read in the same order WriteState writes them, which is required for
            // the stream to be read back correctly.
            this.gcReportIndexBuffer.i(reader, delta, reportCount);
            this.fullGcReportIndexBuffer.i(reader, delta, reportCount);
            this.reportCountHistory.i(reader, delta, reportCount);
            this.gcReports.i(reader, delta, reportCount);
            this.fullGcReports.i(reader, delta, reportCount);

            // A snapshot of the three buffer totals taken after the buffers are loaded; it is
            // passed to every type entry (S) and every summary entry (a) below.
            IndexSnapshot typeReports = new IndexSnapshot(this.AccumulatedReportTimes.TotalCount, this.GcReportIndices.TotalCount, this.FullGcReportIndices.TotalCount);

            int typeCount = reader.e();

            // A full load replaces the dictionary, while a delta keeps the existing entries and
            // adds or updates them.
            if (!delta)
            {
                this.typeEntries = new Dictionary<TypeKey, RealTimeTypeEntry>(typeCount);
            }

            FullRealTimeData owner = this.Owner;

            for (int i = 0; i < typeCount; i++)
            {
                // Each type record is a type id followed by a symbol offset, the pair WriteState
                // writes for each type.
                ManagedTypeId typeId = new ManagedTypeId(reader.l());
                uint typeOffset = reader.l();
                ProcessTypeHandle symbol = process.R(this.Runtime, typeOffset);
                TypeKey key = new TypeKey(typeId, typeOffset);
                RealTimeTypeEntry typeEntry;

                // An unknown type id is accepted only when a selection log is given. In that case
                // an uninitialized type is added to the process and its id is logged in
                // selection.c; without a log, the load fails with IOException.
                if (!this.typeEntries.TryGetValue(key, out typeEntry))
                {
                    ManagedType managedType = process.GetManagedType(typeId);
                    if (managedType == null)
                    {
                        if (selection != null)
                        {
                            managedType = process.AddUnitializedManagedType(typeId);
                            selection.c.Add(typeId);
                        }
                        else
                        {
                            throw new IOException("Unknown real-time typeId.");
                        }
                    }

                    typeEntry = new RealTimeTypeEntry(symbol, managedType);
                    this.typeEntries.Add(key, typeEntry);

                    if (selection != null)
                    {
                        selection.b.Add(typeEntry);
                    }

                    // Each newly created entry goes to the owner's v, as AddTypeEntry also does.
                    owner.v(typeEntry);
                }

                typeEntry.h(reader, delta, reportCount);
                typeEntry.S(typeReports);
                
                this.Owner.dU(typeEntry.Type);
            }

            // Summary records carry only a symbol offset, matching the summaryEntries key.
            int summaryEntryCount = reader.e();
            if (!delta)
            {
                this.summaryEntries = new Dictionary<uint, RealTimeTypeSummaryEntry>(summaryEntryCount);
            }

            for (int i = 0; i < summaryEntryCount; i++)
            {
                uint symbolOffset = reader.l();
                ProcessTypeHandle symbol = process.R(this.Runtime, symbolOffset);

                RealTimeTypeSummaryEntry summaryEntry;
                if (!this.summaryEntries.TryGetValue(symbolOffset, out summaryEntry))
                {
                    summaryEntry = new RealTimeTypeSummaryEntry(symbol);
                    this.summaryEntries.Add(symbolOffset, summaryEntry);
                    this.Owner.S(summaryEntry);
                }

                summaryEntry.h(reader, delta, reportCount);
                summaryEntry.a(typeReports);
            }


            // Loaded entries change their sizes, so both totals are rebuilt from scratch.
            this.UpdateTotals();
        }

        /// <summary>
        /// Applies the same physical/virtual split as the end of ApplyReport, but runs no per-entry
        /// update steps.
        /// </summary>
        private void UpdateTotals()
        {
            this.physicalBytesCount = 0;
            this.physicalClampedBytesCount = 0;

            this.virtualBytesCount = 0;
            this.virtualClampedBytesCount = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.a(typeEntry))
                {
                    this.physicalBytesCount += typeEntry.CompressedSize;
                    this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                }
                else
                {
                    this.virtualBytesCount += typeEntry.CompressedSize;
                    this.virtualClampedBytesCount += typeEntry.ExpandedByteCount;
                }
            }

            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                this.physicalBytesCount += summaryEntry.CompressedSize;
                this.physicalClampedBytesCount += summaryEntry.ExpandedByteCount;
            }

            this.physicalBytesCount += this.runtimeEntry.CompressedSize;
            this.physicalClampedBytesCount += this.runtimeEntry.ExpandedByteCount;
        }

        /// <summary>
        /// After calling the buffer's a(value), scans backwards from the last index down to the
        /// base and returns the index just after the last entry that is smaller than value. For
        /// ascending contents [2,5,7,9] with base 0: value 6 stops at 5 and returns 2, value 1
        /// returns the base 0, and value 10 returns 4, which is TotalCount.
        /// </summary>
        internal static int FindStartIndex(HistoryBuffer<int> historyBuffer, int value)
        {
            historyBuffer.a(value);

            for (int first = historyBuffer.LinearIndexBase, i = historyBuffer.TotalCount - 1; i >= first; i--)
            {
                if (historyBuffer[i] < value)
                {
                    return i + 1;
                }
            }

            return historyBuffer.LinearIndexBase;
        }

        /// <summary>
        /// Bundles the report offset with the first GC and full-GC sample indices whose report
        /// index is at or after that offset.
        /// </summary>
        private IndexSnapshot FindReportIndices(int offset)
        {
            int firstGcReportIndex = FindStartIndex(this.gcReportIndexBuffer, offset);
            int firstFullGcReportIndex = FindStartIndex(this.fullGcReportIndexBuffer, offset);
            return new IndexSnapshot(offset, firstGcReportIndex, firstFullGcReportIndex);
        }

        internal void WriteState(
            BinaryWriter binaryWriter,
            bool delta,
            int reportCount,
            IDictionary<ManagedTypeId, int> sendTypeIds)
        {
            IndexSnapshot typeReports = null;

            int gcReportIndex;
            int fullGcReportIndex;
            // A delta starts the GC buffers at the first samples belonging to reportCount or
            // later; a full write starts at 0 and leaves typeReports null for the summary writes.
            if (delta)
            {
                typeReports = this.FindReportIndices(reportCount);
                gcReportIndex = typeReports.r;
                fullGcReportIndex = typeReports.E;
            }
            else
            {
                gcReportIndex = 0;
                fullGcReportIndex = 0;
            }
            
            this.gcReportIndexBuffer.l(binaryWriter, delta, gcReportIndex);
            this.fullGcReportIndexBuffer.l(binaryWriter, delta, fullGcReportIndex);
		    // Same adjustment as RealTimeResourceEntry.WriteReport: a count one past the history
		    // base is lowered by one, so base 9 with count 10 writes with 9.
		    int actualReportCount = reportCount;
		    if (actualReportCount == this.reportCountHistory.LinearIndexBase + 1)
            {
                actualReportCount--;
            }
            this.reportCountHistory.l(binaryWriter, delta, actualReportCount);
            this.gcReports.l(binaryWriter, delta, gcReportIndex);
            this.fullGcReports.l(binaryWriter, delta, fullGcReportIndex);

            Dictionary<ManagedTypeId, IndexSnapshot> newTypeReports = null;

            int typeCount;
            // On a delta, only types listed in sendTypeIds are written, each from the report count
            // given for its id. A full write includes every type and passes a null snapshot.
            if (delta)
            {
                newTypeReports = new Dictionary<ManagedTypeId, IndexSnapshot>();
                typeCount = GetTypeCount(sendTypeIds, newTypeReports);
            }
            else
            {
                typeCount = this.typeEntries.Count;
            }

            // This count must equal the number of records the loop writes; GetTypeCount counts
            // using the same dictionary lookup the loop uses to filter.
            binaryWriter.Write(typeCount);
            if (typeCount > 0)
            {
                foreach (KeyValuePair<TypeKey, RealTimeTypeEntry> typeEntry in this.typeEntries)
                {
                    IndexSnapshot tr = null;
                    if (!delta || newTypeReports.TryGetValue(typeEntry.Key.h, out tr))
                    {
                        // Written in the order LoadReport reads them back: type id first, then
                        // symbol offset.
                        binaryWriter.Write(typeEntry.Key.h.B());
                        binaryWriter.Write(typeEntry.Key.l);
                        typeEntry.Value.c(binaryWriter, tr);
                    }
                }
            }


            // Summary entries are always all written, on deltas too, and they share the single
            // snapshot computed for reportCount.
            int summaryEntryCount = this.summaryEntries.Count;
            binaryWriter.Write(summaryEntryCount);
            foreach (KeyValuePair<uint, RealTimeTypeSummaryEntry> summaryEntry in this.summaryEntries)
            {
                binaryWriter.Write(summaryEntry.Key);
                summaryEntry.Value.y(binaryWriter, typeReports);
            }
        }

        /// <summary>
        /// Fills newTypeReports with one snapshot per requested id and counts the type entries
        /// whose id is in it. The count can exceed sendTypeIds.Count when an id appears under
        /// several symbol offsets. A null or empty sendTypeIds gives 0, so such a delta writes no
        /// type records.
        /// </summary>
        private int GetTypeCount(IDictionary<ManagedTypeId, int> sendTypeIds, Dictionary<ManagedTypeId, IndexSnapshot> newTypeReports)
        {
            int newTypeCount = 0;
            if (sendTypeIds != null && sendTypeIds.Count > 0)
            {
                foreach (KeyValuePair<ManagedTypeId, int> sendTypeId in sendTypeIds)
                {
                    IndexSnapshot rr = this.FindReportIndices(sendTypeId.Value);
                    newTypeReports.Add(sendTypeId.Key, rr);
                }

                IndexSnapshot tr;
                foreach (KeyValuePair<TypeKey, RealTimeTypeEntry> typeEntry in this.typeEntries)
                {
                    if (newTypeReports.TryGetValue(typeEntry.Key.h, out tr))
                    {
                        newTypeCount++;
                    }
                }
            }

            return newTypeCount;
        }

        public ManagedRuntime Runtime { get; private set; }
        public override TimeCollection AccumulatedReportTimes 
        {
            get
            {
                return this.reportCountHistory;
            }
        }

        public HistoryBuffer<int> GcReportIndices
        {
            get
            {
                return this.gcReportIndexBuffer;
            }
        }

        public HistoryBuffer<int> FullGcReportIndices
        {
            get
            {
                return this.fullGcReportIndexBuffer;
            }
        }

        public RealTimeRuntimeEntry RuntimeEntry 
        {
            get
            {
                return this.runtimeEntry;
            }
        }

        public RealTimeRuntimeGcBuffer GcReports
        {
            get
            {
                return this.gcReports;
            }
        }

        public RealTimeRuntimeFullGcBuffer FullGcReports
        {
            get
            {
                return this.fullGcReports;
            }
        }

        /// <summary>
        /// The indexer assignment overwrites an entry with the same key instead of throwing, as Add
        /// would.
        /// </summary>
        private void AddTypeEntry(RealTimeTypeEntry entry)
        {
            this.Owner.v(entry);
            this.typeEntries[new TypeKey(entry.Type.Id, entry.T.d)] = entry;
        }

        /// <summary>
        /// Seeds an empty GC sample, indexed at the latest report (TotalCount - 1), when no sample
        /// exists yet and the buffer is not reduced. After InitializeReportCount that index is 0.
        /// The full-GC buffer is seeded the same way, but only when this report carries a full GC.
        /// </summary>
        private void SetLiveTypesCount(bool hasFullGc)
        {
            int reportInfoCount = this.reportCountHistory.TotalCount;
            if (this.gcReports.ExpandedCount == 0 && !this.gcReports.IsReduced)
            {
                this.gcReports.D(new RuntimeGcSample());
                this.gcReportIndexBuffer.e(reportInfoCount - 1);
            }
            if (hasFullGc && this.fullGcReports.ExpandedCount == 0 && !this.fullGcReports.IsReduced)
            {
                this.fullGcReports.e(0);
                this.fullGcReportIndexBuffer.e(reportInfoCount - 1);
            }
        }

        /// <summary>
        /// Applies one live report. The counts are captured before this report's time and GC sample
        /// are appended, so liveTypesCount is the new report's own index and gcReportsCount is the
        /// position its GC sample will take.
        /// </summary>
        internal void ApplyReport(RuntimeUpdate sampleCollection, List<RealTimeInstanceSetEntry> updateEntryTypes)
        {
            TimeSpan time = sampleCollection.bwd;
            double timeInSeconds = time.TotalSeconds;

            bool hasFullGc = ((sampleCollection.r & UpdateFlags.FullGc) != 0);
            SetLiveTypesCount(hasFullGc);

            int liveTypesCount = this.reportCountHistory.TotalCount;
            int gcReportsCount = this.gcReportIndexBuffer.TotalCount;
            int fullGcReportsCount = this.fullGcReportIndexBuffer.TotalCount;

            // currentReportTimesCount is one more than liveTypesCount; the check below compares
            // entries against it.
            this.reportCountHistory.e(timeInSeconds);
            int currentReportTimesCount = this.reportCountHistory.TotalCount;

            ManagedTypeId typeId;
            uint symbolOffset;
            
            for (int sampleIndex = 0; sampleIndex < sampleCollection.bwf.Length; sampleIndex++)
            {
                TypeReport profileSample = sampleCollection.bwf[sampleIndex];
                
                typeId = profileSample.Q;
                symbolOffset = profileSample.T;

                RealTimeTypeEntry typeEntry;
                // A type seen for the first time starts its history at this report's index, is
                // handed back to the caller through updateEntryTypes, and is registered with the
                // owner.
                if (!this.typeEntries.TryGetValue(new TypeKey(typeId, symbolOffset), out typeEntry))
                {
                    ManagedType managedType = this.Owner.Process.GetManagedType(typeId);
                    ProcessTypeHandle symbol = this.Owner.Process.R(this.Runtime, symbolOffset);
                    
                    typeEntry = new RealTimeTypeEntry(managedType, liveTypesCount, symbol);
                    
                    updateEntryTypes.Add(typeEntry);
                    
                    this.AddTypeEntry(typeEntry);
                }

                typeEntry.fJ(ref profileSample);
                typeEntry.I(ref profileSample, gcReportsCount);
                // The full-GC step runs only when the report's flags include FullGc, which keeps
                // the full-GC buffers in line with fullGcReportIndexBuffer.
                if (hasFullGc)
                {
                    typeEntry.B(ref profileSample, fullGcReportsCount);
                }
            }

            // Records this report's index against the new GC sample, after all type samples are
            // applied.
            this.gcReportIndexBuffer.e(liveTypesCount);
            this.gcReports.D(sampleCollection.bwe);
            if (hasFullGc)
            {
                this.fullGcReportIndexBuffer.e(liveTypesCount);
                this.fullGcReports.e(sampleCollection.bwe.R);
            }

            this.physicalBytesCount = 0;
            this.physicalClampedBytesCount = 0;
            this.virtualBytesCount = 0;
            this.virtualClampedBytesCount = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                // Entries that got no sample in this report are still behind the report count, so
                // their last totals are carried forward. For example, an entry at 7 after the 8th
                // report time is appended is carried forward once.
                if (typeEntry.DeltaBuffer.ExpandedTotalCount < currentReportTimesCount)
                {
                    typeEntry.ResetToLastItem();
                    typeEntry.HasPendingMerge(gcReportsCount);
                    if (hasFullGc)
                    {
                        typeEntry.HasRetainedReports(fullGcReportsCount);
                    }
                }

                ProcessTypeHandle symbol = typeEntry.T;
                // Summary entries are created on first use and fed from every type entry after
                // that type's own update.
                RealTimeTypeSummaryEntry summaryEntry = this.EnsureVirtualEntry(liveTypesCount, symbol);
                summaryEntry.e(typeEntry);
                summaryEntry.L(typeEntry);
                if (hasFullGc)
                {
                    summaryEntry.hN(typeEntry);
                }

                if (this.Owner.a(typeEntry))
                {
                    this.physicalBytesCount += typeEntry.CompressedSize;
                    this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                }
                else
                {
                    this.virtualBytesCount += typeEntry.CompressedSize;
                    this.virtualClampedBytesCount += typeEntry.ExpandedByteCount;
                }
            }

            // The summary steps run only after every type entry has fed them, and then their sizes
            // are added to the physical totals.
            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.K();
                summaryEntry.hh(gcReportsCount);
                if (hasFullGc)
                {
                    summaryEntry.hk(fullGcReportsCount);
                }

                this.physicalBytesCount += summaryEntry.CompressedSize;
                this.physicalClampedBytesCount += summaryEntry.ExpandedByteCount;
            }

            this.physicalBytesCount += this.runtimeEntry.CompressedSize;
            this.physicalClampedBytesCount += this.runtimeEntry.ExpandedByteCount;
        }

        /// <summary>
        /// Works like ApplyReport but touches no GC or full-GC buffers or indices. It also passes
        /// each record's symbol offset to the owner's dN.
        /// </summary>
        internal void ApplySummaryReport(SummaryUpdate sampleCollection, List<RealTimeInstanceSetEntry> updateEntries)
        {
            TimeSpan time = sampleCollection.T;
            double timeInSeconds = time.TotalSeconds;

            int liveTypesCount = this.reportCountHistory.TotalCount;

            this.reportCountHistory.e(timeInSeconds);
            int currentReportTimesCount = this.reportCountHistory.TotalCount;

            ManagedTypeId typeId;
            uint symbolOffset;
            
            for (int sampleIndex = 0; sampleIndex < sampleCollection.bwg.Length; sampleIndex++)
            {
                SummaryRecord profileSample = sampleCollection.bwg[sampleIndex];
                
                typeId = profileSample.Q;
                symbolOffset = profileSample.T;

                this.Owner.dN(symbolOffset);

                RealTimeTypeEntry typeEntry;
                if (!this.typeEntries.TryGetValue(new TypeKey(typeId, symbolOffset), out typeEntry))
                {
                    ManagedType managedType = this.Owner.Process.GetManagedType(typeId);
                    ProcessTypeHandle symbol = this.Owner.Process.R(this.Runtime, symbolOffset);
                    
                    typeEntry = new RealTimeTypeEntry(managedType, liveTypesCount, symbol);
                    
                    updateEntries.Add(typeEntry);
                    
                    this.AddTypeEntry(typeEntry);
                }

                typeEntry.fJ(ref profileSample);

                this.summarySampleTotal += profileSample.t;
            }

            this.physicalBytesCount = 0;
            this.physicalClampedBytesCount = 0;
            this.virtualBytesCount = 0;
            this.virtualClampedBytesCount = 0;

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                // The same carry-forward rule as in ApplyReport, without the GC steps.
                if (typeEntry.DeltaBuffer.ExpandedTotalCount < currentReportTimesCount)
                {
                    typeEntry.ResetToLastItem();
                }

                ProcessTypeHandle symbol = typeEntry.T;
                RealTimeTypeSummaryEntry summaryEntry = this.EnsureVirtualEntry(liveTypesCount, symbol);
                summaryEntry.e(typeEntry);

                if (this.Owner.a(typeEntry))
                {
                    this.physicalBytesCount += typeEntry.CompressedSize;
                    this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                }
                else
                {
                    this.virtualBytesCount += typeEntry.CompressedSize;
                    this.virtualClampedBytesCount += typeEntry.ExpandedByteCount;
                }
            }

            foreach (RealTimeTypeSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.K();
                this.physicalBytesCount += summaryEntry.CompressedSize;
                this.physicalClampedBytesCount += summaryEntry.ExpandedByteCount;
            }

            this.physicalBytesCount += this.runtimeEntry.CompressedSize;
            this.physicalClampedBytesCount += this.runtimeEntry.ExpandedByteCount;
        }

        /// <summary>
        /// Returns the one summary entry for the symbol's offset. On first sight it is created with
        /// counterCount and passed to the owner's S.
        /// </summary>
        private RealTimeTypeSummaryEntry EnsureVirtualEntry(int counterCount, ProcessTypeHandle symbol)
        {
            uint symbolOffset = symbol.d;
            RealTimeTypeSummaryEntry typeEntry;
            if (!this.summaryEntries.TryGetValue(symbolOffset, out typeEntry))
            {
                typeEntry = new RealTimeTypeSummaryEntry(counterCount, symbol);

                this.summaryEntries.Add(symbolOffset, typeEntry);
                this.Owner.S(typeEntry);
            }

            return typeEntry;
        }                
            
        /// <summary>
        /// The Owned pair reports the physical totals and the Unowned pair reports the virtual
        /// totals, as last computed by ApplyReport, ApplySummaryReport, LoadReport, ResetTotalsFor
        /// or SetWindow.
        /// </summary>
        internal int OwnedCompressedSize
        {
            get
            {
                return this.physicalBytesCount;
            }
        }

        internal override int OwnedExpandedSize
        {
            get
            {
                return this.physicalClampedBytesCount;
            }
        }

        internal int UnownedCompressedSize
        {
            get
            {
                return this.virtualBytesCount;
            }
        }

        internal override int UnownedExpandedSize
        {
            get
            {
                return this.virtualClampedBytesCount;
            }
        }

        /// <summary>
        /// Rebuilds only the expanded total of one side, running Compact on each of that side's
        /// entries before reading its size. Summary entries and the runtime entry count only toward
        /// the physical side. Compressed totals are left unchanged.
        /// </summary>
        internal override void ResetTotalsFor(bool physical)
        {
            if (physical)
            {
                this.physicalClampedBytesCount = 0;
            }
            else
            {
                this.virtualClampedBytesCount = 0;
            }

            if (physical)
            {
                foreach (RealTimeTypeSummaryEntry typeEntry in this.summaryEntries.Values)
                {
                    typeEntry.Compact();
                    this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                }

                this.runtimeEntry.Compact();
                this.physicalClampedBytesCount += this.runtimeEntry.ExpandedByteCount;
            }

            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.a(typeEntry) == physical)
                {
                    typeEntry.Compact();

                    if (physical)
                    {
                        this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                    }
                    else
                    {
                        this.virtualClampedBytesCount += typeEntry.ExpandedByteCount;
                    }
                }
            }
        }

        internal override void SetWindow(int startReportCount, int endReportCount)
        {
            this.physicalClampedBytesCount = 0;
            this.virtualClampedBytesCount = 0;

            // The report-time base is only ever raised.
            if (startReportCount > this.reportCountHistory.LinearIndexBase)
            {
                this.reportCountHistory.LinearIndexBase = startReportCount;
            }

            // Moves the GC index base past samples taken before startReportCount. The loop after
            // it finds the first sample at or after endReportCount. With indices [0,3,6,9], start
            // 4 and end 8, the base moves to index 2 and the end index is 3.
            int gcReportIndex = this.gcReportIndexBuffer.LinearIndexBase;
            while ((this.gcReportIndexBuffer.Count > 0) && (this.gcReportIndexBuffer[gcReportIndex] < startReportCount))
            {
                gcReportIndex++;
                this.gcReportIndexBuffer.LinearIndexBase = gcReportIndex;
            }

            int linearGcReportIndex = this.gcReportIndexBuffer.LinearIndexBase;
            for (; linearGcReportIndex < this.gcReportIndexBuffer.TotalCount && this.gcReportIndexBuffer[linearGcReportIndex] < endReportCount; linearGcReportIndex++)
            { }
            
            // Same two searches over the full-GC indices.
            int fullGcReportIndex = this.fullGcReportIndexBuffer.LinearIndexBase;
            while ((this.fullGcReportIndexBuffer.Count > 0) && (this.fullGcReportIndexBuffer[fullGcReportIndex] < startReportCount))
            {
                fullGcReportIndex++;

                this.fullGcReportIndexBuffer.LinearIndexBase = fullGcReportIndex;
            }
            
            int linearFullGcReportIndex = this.fullGcReportIndexBuffer.LinearIndexBase;
            for (; linearFullGcReportIndex < this.fullGcReportIndexBuffer.TotalCount && this.fullGcReportIndexBuffer[linearFullGcReportIndex] < endReportCount; linearFullGcReportIndex++)
            { }
            
            this.runtimeEntry.AdvanceWindow(startReportCount, gcReportIndex, fullGcReportIndex);

            this.physicalClampedBytesCount += this.runtimeEntry.ExpandedByteCount;

            foreach (RealTimeTypeSummaryEntry typeEntry in this.summaryEntries.Values)
            {
                typeEntry.AdvanceWindow(startReportCount, gcReportIndex, fullGcReportIndex);
                                             
                this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
            }
            
            // Type entries on the physical side are advanced to the window start. The others are
            // advanced to the window end, using the end indices found above.
            foreach (RealTimeTypeEntry typeEntry in this.typeEntries.Values)
            {
                if (this.Owner.a(typeEntry))
                {
                    typeEntry.AdvanceWindow(startReportCount, gcReportIndex, fullGcReportIndex);

                    this.physicalClampedBytesCount += typeEntry.ExpandedByteCount;
                }
                else
                {
                    typeEntry.AdvanceWindow(endReportCount, linearGcReportIndex, linearFullGcReportIndex);
                    this.virtualClampedBytesCount += typeEntry.ExpandedByteCount;
                }
            }
        }

        /// <summary>
        /// Both properties return live views of the current dictionaries; a full LoadReport
        /// replaces the dictionaries, so views taken earlier keep showing the old ones.
        /// </summary>
        public ICollection<RealTimeTypeEntry> TypeEntries
        {
            get
            {
                return this.typeEntries.Values;
            }
        }
        
        public ICollection<RealTimeTypeSummaryEntry> SummaryEntries
        {
            get
            {
                return this.summaryEntries.Values;
            }
        }
    }
}
