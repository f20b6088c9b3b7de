/*
 * Holds the real-time memory data for one managed runtime: report times, the GC and full-GC pause
 * index histories, a runtime-wide entry, per-type entries keyed by type id plus assembly id, and
 * per-assembly summary entries. Data arrives either by deserializing a stored report (ReadReport)
 * or by applying live DeltaReport and UpdateReport snapshots, and leaves through WriteReport,
 * which writes either everything or only what follows a given report id. The pause-interval
 * buffers hold report-time indices, so GC-indexed data can be lined up with report indices through
 * FindReportIndex and CalcReportIndices. Each path that changes data also rebuilds the cached
 * owned and unowned totals, using the owner's IsOwnedEntry to split them. InitializeReportCount
 * has to run before any report time is added.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GaltaVan.Profiler.Runtime;

using GaltaVan.Metadata.Managed;

using GaltaVan;
using ProfilerSessions;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Owner, from the base class, supplies the process, the ownership test and the registration
    /// calls that every newly created type or summary entry is passed to.
    /// </summary>
    public class RuntimeRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Passed to GetTypeDescriptor whenever an assembly id is resolved.
        /// </summary>
        ManagedRuntime managedRuntime;
        /// <summary>
        /// Report times in seconds, one per report; its TotalCount before a report is added is the
        /// index that new type and summary entries start at.
        /// </summary>
        TimeCollection reportTimes;
        /// <summary>
        /// Keyed by type id and assembly id together, so one type id seen under two assembly ids
        /// yields two separate entries.
        /// </summary>
        Dictionary<TypeKey, RealTimeTypeEntry> typeEntryMap;
        /// <summary>
        /// One summary per assembly id, covering the untracked types of that assembly.
        /// </summary>
        Dictionary<uint, RealTimeTypeSummaryEntry> summaryMap;
        RealTimeRuntimeGcBuffer gcRealTimeBuffer;
        /// <summary>
        /// For each GC buffer entry, the report-time index at which it was recorded;
        /// FindReportIndex searches these stamps.
        /// </summary>
        IndicesHistoryBuffer gcPauseIntervals;
        RealTimeRuntimeFullGcBuffer fullGcRealTimeBuffer;
        /// <summary>
        /// Same as gcPauseIntervals but for full GCs, appended to only when a report carries
        /// full-GC data.
        /// </summary>
        IndicesHistoryBuffer fullGcPauseIntervals;
        RealTimeRuntimeEntry runtimeEntry;
        /// <summary>
        /// Running sum of SizeChange over every type entry of every ApplyUpdate call.
        /// </summary>
        long updatedSize;
        /// <summary>
        /// Cached totals; ReadReport, ApplyDelta and ApplyUpdate rebuild all four, while
        /// ResetCounts and ShiftWindow rebuild only the sizes.
        /// </summary>
        int totalInstanceCount;
        int ownedSize;
        int unownedCount;
        int unownedSize;

        internal RuntimeRealTimeData( FullRealTimeData fullRealTimeData, ManagedRuntime managedRuntime )
            : base( fullRealTimeData )
        {
            this.managedRuntime = managedRuntime;

            this.reportTimes = new TimeCollection( 0 );

            this.typeEntryMap = new Dictionary<TypeKey, RealTimeTypeEntry>( 1000 );
            this.summaryMap = new Dictionary<uint, RealTimeTypeSummaryEntry>();

            this.gcRealTimeBuffer = new RealTimeRuntimeGcBuffer( 0 );
            this.gcPauseIntervals = new IndicesHistoryBuffer( 0 );

            this.fullGcRealTimeBuffer = new RealTimeRuntimeFullGcBuffer( 0 );
            this.fullGcPauseIntervals = new IndicesHistoryBuffer( 0 );

            // The runtime entry gets the same two GC buffer instances that this object appends to.
            this.runtimeEntry = new RealTimeRuntimeEntry( managedRuntime, this.gcRealTimeBuffer, this.fullGcRealTimeBuffer );
        }

        /// <summary>
        /// With initialReportCount 5 the base becomes 4, and the 0.0 placeholder is stored as the
        /// first time after that base.
        /// </summary>
        internal void InitializeReportCount(int initialReportCount)
        {
            if( reportTimes.Count != 0 )
                throw new ArgumentException("Cannot initialize initial report count when real-time data has been added.");

            // Bias the index with the initial count to make it easier to access indices relative to the last
            // previous report.
            reportTimes.LinearIndexBase = initialReportCount-1;

            // The placeholder 0.0 marks the start of the report range.
            reportTimes.Add(0.0);
        }

        /// <summary>
        /// The read order here (GC indices, full-GC indices, report times, GC buffer, full-GC
        /// buffer, types, summaries) matches the write order in WriteReport and must stay in step
        /// with it. When quickProfilerData is given, unknown type ids are tolerated and recorded
        /// instead of failing.
        /// </summary>
        internal void ReadReport( ReportReader reader, bool isDelta, int serializationReportCount,
            ReportContext quickProfilerData )
        {
                ProfiledProcess process = this.Owner.Process;

                this.gcPauseIntervals.Deserialize( reader, isDelta, serializationReportCount );
                this.fullGcPauseIntervals.Deserialize( reader, isDelta, serializationReportCount );
                this.reportTimes.Deserialize( reader, isDelta, serializationReportCount );

                this.gcRealTimeBuffer.Deserialize( reader, isDelta, serializationReportCount );
                this.fullGcRealTimeBuffer.Deserialize( reader, isDelta, serializationReportCount );

                // Taken after all buffers are read, so every entry is aligned to the same end
                // counts.
                ReportIndexSet reportIndices = new ReportIndexSet( this.reportTimes.TotalCount,
                    this.gcPauseIntervals.TotalCount, this.fullGcPauseIntervals.TotalCount );

                int typeCount = reader.ReadInt32();
                // A full report replaces the map with a fresh one sized to the count; a delta
                // report keeps the existing entries and merges into them.
                if( !isDelta )
                    this.typeEntryMap = new Dictionary<TypeKey, RealTimeTypeEntry>( typeCount );

                for( int i = 0; i < typeCount; i++ )
                {
                    ManagedTypeId typeId = new ManagedTypeId( reader.ReadUInt32() );
                    uint assId = reader.ReadUInt32();

                    TypeDescriptor assy = process.GetTypeDescriptor( Runtime, assId );


                    TypeKey idAndAss = new TypeKey( typeId, assId );

                    RealTimeTypeEntry entry;
                    if( !typeEntryMap.TryGetValue( idAndAss, out entry ) )
                    {
                        ManagedType managedType = process.GetManagedType( typeId );
                        // An unknown type id only gets a placeholder type when a quick profiler
                        // context is present; otherwise the read stops with an IOException partway
                        // through the stream.
                        if( managedType == null )
                        {
                            if( quickProfilerData != null )
                            {
                                managedType = process.AddUnitializedManagedType( typeId );
                                quickProfilerData.UninitializedTypes.Add( typeId );
                            }
                            else
                            {
                                throw new IOException("Unknown real-time typeId.");
                            }
                        }

                        // Created once per type id and assembly id pair, then added to the map,
                        // the context list and the owner.
                        entry = new RealTimeTypeEntry( assy, managedType );

                        this.typeEntryMap.Add( idAndAss, entry );
                        if( quickProfilerData != null )
                            quickProfilerData.RealTimeEntries.Add(entry);

                        this.Owner.AddTypeEntry(entry);
                    }

                    // Reads its own data first and then aligns it to the shared end counts.
                    entry.Deserialize( reader, isDelta, serializationReportCount );
                    entry.UpdateReportIndices( reportIndices );

                    // Runs for every type read, whether the entry is new or already known.
                    this.Owner.UpdateModuleRootResult( entry.Type );
                }

                // Untracked types arrive as per-assembly summaries, keyed by assembly id only.
                int untrackedTypeCount = reader.ReadInt32();
                if( !isDelta )
                    this.summaryMap = new Dictionary<uint, RealTimeTypeSummaryEntry>( untrackedTypeCount );

                for( int i = 0; i < untrackedTypeCount; i++ )
                {
                    uint assId = reader.ReadUInt32();
                    TypeDescriptor assy = process.GetTypeDescriptor( Runtime, assId );

                    RealTimeTypeSummaryEntry entry;
                    if( !summaryMap.TryGetValue( assId, out entry ) )
                    {
                        entry = new RealTimeTypeSummaryEntry( assy );

                        this.summaryMap.Add( assId, entry );
                        this.Owner.AddSummaryEntry(entry);
                    }

                    entry.Deserialize( reader, isDelta, serializationReportCount );
                    entry.UpdateReportIndices( reportIndices );
                }

                // Totals are rebuilt from scratch rather than adjusted.
                UpdateAccumulatedData();
        }

        /// <summary>
        /// Type entries are split into owned and unowned by the owner, whereas summaries and the
        /// runtime entry always count as owned.
        /// </summary>
        void UpdateAccumulatedData()
        {
            totalInstanceCount = 0;
            ownedSize = 0;
            this.unownedCount = 0;
            unownedSize = 0;

            foreach( RealTimeTypeEntry entry in typeEntryMap.Values )
            {
                if( Owner.IsOwnedEntry(entry) )
                {
                    this.totalInstanceCount += entry.InstanceCount;
                    this.ownedSize += entry.Size;
                }
                else
                {
                    this.unownedCount += entry.InstanceCount;
                    this.unownedSize += entry.Size;
                }
            }

            foreach( RealTimeTypeSummaryEntry entry in summaryMap.Values )
            {
                this.totalInstanceCount += entry.InstanceCount;
                this.ownedSize += entry.Size;
            }

            this.totalInstanceCount += this.runtimeEntry.InstanceCount;
            this.ownedSize += this.runtimeEntry.Size;
        }

        /// <summary>
        /// Scans from newest to oldest for the last stamp below reportId and returns the position
        /// after it, which is the first GC entry recorded at or after reportId. Example: base 0,
        /// stamps [0,2,5], reportId 3 gives 5 (no), 2 (yes), so the result is 2. If no stamp is
        /// below reportId, or the buffer is empty, the result is LinearIndexBase; if even the
        /// newest is below it, the result is TotalCount.
        /// </summary>
        internal static int FindReportIndex( HistoryBuffer<int> historyBuffer, int reportId )
        {
            for( int first = historyBuffer.LinearIndexBase, i = historyBuffer.TotalCount-1;
                i >= first; i-- )
            {
                if( historyBuffer[i] < reportId )
                    return i + 1;
            }

            return historyBuffer.LinearIndexBase;
        }

        /// <summary>
        /// reportId is used directly as the report-time index; the GC and full-GC positions are
        /// looked up from the pause stamps.
        /// </summary>
        ReportIndexSet CalcReportIndices( int reportId )
        {
            int gcIndex = FindReportIndex(this.gcPauseIntervals, reportId);
            int fullGcIndex = FindReportIndex(this.fullGcPauseIntervals, reportId);

            return new ReportIndexSet(reportId, gcIndex, fullGcIndex);
        }

        internal void WriteReport( BinaryWriter writer, bool IsDelta, int reportId, IDictionary<ManagedTypeId, int> startReportIds)
        {
            // Create a tuple of type report indeces that corresponds to the first report. This
            // is used to find the first report indices corresponding to the requested reportId,
            // for each types.
            ReportIndexSet reportIndices = null;
                // In a full write both GC buffers start from 0; in a delta write they start at the
                // positions matching reportId.
                int gcPauseIntervalBufferReportId;
                int fullGcPauseIntervalBufferReportId;

                if( IsDelta )
                {
                    reportIndices = this.CalcReportIndices( reportId );
                    gcPauseIntervalBufferReportId = reportIndices.GcIndex;
                    fullGcPauseIntervalBufferReportId = reportIndices.FullGcIndex;
                }
                else
                {
                    gcPauseIntervalBufferReportId = 0;
                    fullGcPauseIntervalBufferReportId = 0;
                }

                this.gcPauseIntervals.Serialize( writer, IsDelta, gcPauseIntervalBufferReportId);
                this.fullGcPauseIntervals.Serialize( writer, IsDelta, fullGcPauseIntervalBufferReportId);

                // When reportId is one past the base, report times are written from the base
                // itself. Example: base 4 and reportId 5 write from 4.
                int reportId2 = reportId;
                if( reportId2 == reportTimes.LinearIndexBase+1 )
                    reportId2--;
                this.reportTimes.Serialize( writer, IsDelta, reportId2 );
                this.gcRealTimeBuffer.Serialize( writer, IsDelta, gcPauseIntervalBufferReportId);
                this.fullGcRealTimeBuffer.Serialize( writer, IsDelta, fullGcPauseIntervalBufferReportId);

                Dictionary<ManagedTypeId, ReportIndexSet> typeReportIndexMap = null;
                int typeCount;
                // In a delta write only types listed in startReportIds are written, and their
                // count has to be known first because it is written before the entries.
                if( IsDelta )
                {
                    typeReportIndexMap = new Dictionary<ManagedTypeId, ReportIndexSet>();
                    typeCount = CalcTypeReportIndices( startReportIds, typeReportIndexMap );
                }
                else
                    typeCount = typeEntryMap.Count;

                writer.Write( typeCount );
                if( typeCount > 0 )
                {
                    foreach( KeyValuePair<TypeKey, RealTimeTypeEntry> pair in typeEntryMap )
                    {
                        ReportIndexSet idxs = null;
                        // Matching is by type id alone, so every assembly variant of a listed type
                        // id is written.
                        if( IsDelta && !typeReportIndexMap.TryGetValue(pair.Key.TypeId, out idxs))
                            continue;

                        writer.Write( pair.Key.TypeId.ToUInt32() );
                        writer.Write( pair.Key.AssemblyId );

                        // In a full write idxs is null for every type.
                        pair.Value.Serialize( writer, idxs );
                    }
                }

                {
                    // Summaries are always all written; in a delta write they use the indices for
                    // reportId, and in a full write reportIndices stays null.
                    int untrackedCount = summaryMap.Count;

                    writer.Write( untrackedCount );
                    foreach( KeyValuePair<uint, RealTimeTypeSummaryEntry> pair in summaryMap )
                    {
                        writer.Write( pair.Key );
                        pair.Value.Serialize( writer, reportIndices );
                    }
                }
        }

        /// <summary>
        /// Fills typeReportIndexMap with an index set for each type's own start report and returns
        /// how many typeEntryMap entries have a type id in that map. This must equal the number of
        /// entries WriteReport's loop writes, since the count precedes them. With null or empty
        /// startReportIds the map stays empty and 0 is returned, so the loop writes nothing.
        /// </summary>
        int CalcTypeReportIndices(IDictionary<ManagedTypeId, int> startReportIds,
                                  Dictionary<ManagedTypeId, ReportIndexSet> typeReportIndexMap)
        {
            int typeCount = 0;

            if( startReportIds != null && startReportIds.Count > 0 )
            {
                foreach(KeyValuePair<ManagedTypeId, int> pair in startReportIds)
                {
                    ReportIndexSet idxs = CalcReportIndices(pair.Value);
                    typeReportIndexMap.Add(pair.Key, idxs);
                }

                foreach(KeyValuePair<TypeKey, RealTimeTypeEntry> pair in typeEntryMap)
                {
                    if (typeReportIndexMap.TryGetValue(pair.Key.TypeId, out ReportIndexSet _))
                    {
                        typeCount++;
                    }
                }
            }
            return typeCount;
        }

        /// <summary>
        /// Gets the ManagedRuntime that this data applies to.
        /// </summary>
        public ManagedRuntime Runtime
        {
            get
            {
                return managedRuntime;
            }
        }

        /// <summary>
        /// Returns the live collection, not a copy.
        /// </summary>
        public override TimeCollection AccumulatedReportTimes
        {
            get
            {
                return reportTimes;
            }
        }

        /// <summary>
        /// Exposes the GC pause stamps, i.e. report-time indices, as a history buffer.
        /// </summary>
        public HistoryBuffer<int> GcReportIndices
        {
            get
            {
                return gcPauseIntervals;
            }
        }

        public HistoryBuffer<int> FullGcReportIndices
        {
            get
            {
                return fullGcPauseIntervals;
            }
        }

        public RealTimeRuntimeEntry RuntimeEntry
        {
            get
            {
                return runtimeEntry;
            }
        }

        public RealTimeRuntimeGcBuffer GcReports
        {
            get
            {
                return gcRealTimeBuffer;
            }
        }

        public RealTimeRuntimeFullGcBuffer FullGcReports
        {
            get
            {
                return fullGcRealTimeBuffer;
            }
        }

        /// <summary>
        /// Registers with the owner and stores through the indexer, which overwrites any entry
        /// already under the same key instead of throwing.
        /// </summary>
        void ReplaceTypeEntry( RealTimeTypeEntry entry )
        {
            this.Owner.AddTypeEntry(entry);
            typeEntryMap[new TypeKey(entry.Type.Id, entry.Descriptor.AssemblyId)] = entry;
        }

        /// <summary>
        /// Adds the starting GC entry only when the buffer holds nothing and has not been reduced,
        /// stamping it with the index of the last report time. The full-GC equivalent is added only
        /// when the report carries full-GC data.
        /// </summary>
        void UpdateIndexBuffers(bool hasIndice)
        {
            int totalCount = reportTimes.TotalCount;

            // Need to add a "dummy" gc/full gc entry for the first call, since this indicates the
            // start of the report range.
            if( gcRealTimeBuffer.ExpandedCount == 0 && !gcRealTimeBuffer.IsReduced )
            {
                gcRealTimeBuffer.AddRealTimeData(new EmptyGcEntry());

                gcPauseIntervals.Add( totalCount-1 );
            }

            if( hasIndice )
            {
                // Need to add a "dummy" gc/full gc entry for the first call, since this indicates the
                // start of the report range.
                if( fullGcRealTimeBuffer.ExpandedCount == 0 && !fullGcRealTimeBuffer.IsReduced )
                {
                    fullGcRealTimeBuffer.AddRealTimeData(0);

                    fullGcPauseIntervals.Add( totalCount-1 );
                }
            }
        }

        /// <summary>
        /// Steps run in order: starting entries, counts captured, report time appended, per-type
        /// data, GC stamps and entries, padding of types that got no data, summary updates, then
        /// totals.
        /// </summary>
        internal void ApplyDelta(DeltaReport snapShotData, List<RealTimeInstanceSetEntry> addedTypes)
        {
            TimeSpan snapShotTimeSpan = snapShotData.Time;
            double reportTime = snapShotTimeSpan.TotalSeconds;
            bool hasIndices = (snapShotData.Flags & ReportFlags.HasFullGcData) != 0;

            UpdateIndexBuffers(hasIndices);

            // Captured before this report's time is added, so new entries and accumulated data use
            // the index of this report's slot.
            int accumulatedReportTimeCount = reportTimes.TotalCount;
            int gcIndicesCount = gcPauseIntervals.TotalCount;
            int fullGcIndicesCount = fullGcPauseIntervals.TotalCount;

            reportTimes.Add( reportTime );

            // Any type whose delta buffer holds fewer items than this count got no data in this
            // report and is padded below.
            int deltaBufferCount = reportTimes.TotalCount;

            for( int i = 0; i < snapShotData.TypeEntries.Length; i++ )
            {
                DeltaTypeEntry entry = snapShotData.TypeEntries[i];
                ManagedTypeId typeId = entry.TypeId;
                uint assId = entry.AssemblyId;

                // Get the type corresponding to the raw type.
                if (!typeEntryMap.TryGetValue(new TypeKey(typeId, assId), out RealTimeTypeEntry realTimeEntry))
                {
                    ManagedType managedType = Owner.Process.GetManagedType(typeId);
                    TypeDescriptor descriptor = Owner.Process.GetTypeDescriptor(managedRuntime, assId);
                    // A new entry starts at the current report count, so its buffers line up with
                    // the existing ones.
                    realTimeEntry = new RealTimeTypeEntry(managedType, accumulatedReportTimeCount, descriptor);

                    addedTypes.Add(realTimeEntry);
                    ReplaceTypeEntry(realTimeEntry);
                }

                realTimeEntry.AddData( ref entry );
                realTimeEntry.AddAccumulatedData( ref entry, gcIndicesCount );

                if( hasIndices )
                    realTimeEntry.AddPauseIntervalData( ref entry, fullGcIndicesCount );
            }

            // The GC stamp and the GC entry are appended together, here and in UpdateIndexBuffers,
            // keeping the two buffers in step.
            gcPauseIntervals.Add( accumulatedReportTimeCount );
            gcRealTimeBuffer.AddRealTimeData( snapShotData.GcEntry );

            if( hasIndices )
            {
                fullGcPauseIntervals.Add( accumulatedReportTimeCount );
                fullGcRealTimeBuffer.AddRealTimeData( snapShotData.GcEntry.FullGcCount );
            }

            this.totalInstanceCount = 0;
            this.ownedSize = 0;
            this.unownedCount = 0;
            unownedSize = 0;

            foreach(RealTimeTypeEntry entry in typeEntryMap.Values)
            {
                // Padding keeps every type entry at the same length as reportTimes, so all entries
                // can be read by one shared index.
                if(entry.DeltaBuffer.ExpandedTotalCount < deltaBufferCount)
                {
                    entry.AddEmptyData();
                    entry.AddEmptyAccumulatedData(gcIndicesCount);
                    if(hasIndices)
                        entry.AddEmptyPauseIntervalData(fullGcIndicesCount);
                }

                // Summaries are created on demand per assembly, and every type entry, padded or
                // not, feeds the summary of its assembly.
                RealTimeTypeSummaryEntry summaryEntry = GetSummaryEntry(accumulatedReportTimeCount,
                    entry.Descriptor);
                summaryEntry.AddTypeEntry(entry);
                summaryEntry.AddDelta(entry);
                if(hasIndices)
                    summaryEntry.AddPauseIntervalData(entry);

                if(Owner.IsOwnedEntry(entry))
                {
                    this.totalInstanceCount += entry.InstanceCount;
                    this.ownedSize += entry.Size;
                }
                else
                {
                    this.unownedCount += entry.InstanceCount;
                    this.unownedSize += entry.Size;
                }
            }

            // Summaries are finished only after all type entries have been fed into them.
            foreach(RealTimeTypeSummaryEntry entry in this.summaryMap.Values)
            {
                entry.FixAccumulatedSeconds();
                entry.AddReferenceData(gcIndicesCount);
                if(hasIndices)
                    entry.AddReleaseReferenceData(fullGcIndicesCount);

                this.totalInstanceCount += entry.InstanceCount;
                this.ownedSize += entry.Size;
            }

            this.totalInstanceCount += this.runtimeEntry.InstanceCount;
            this.ownedSize += this.runtimeEntry.Size;
        }

		/// <summary>
		/// A lighter path than ApplyDelta: it appends the report time and per-type data but adds no
		/// GC stamps, GC entries, accumulated data or pause-interval data.
		/// </summary>
		internal void ApplyUpdate( UpdateReport snapshot,
			List<RealTimeInstanceSetEntry> addedTypes)
		{
            TimeSpan snapShotTimeSpan = snapshot.Time;
            double reportTime = snapShotTimeSpan.TotalSeconds;

            int accumulatedReportTimeCount = reportTimes.TotalCount;

            reportTimes.Add( reportTime );
            int deltaBufferCount = reportTimes.TotalCount;

            for( int i = 0; i < snapshot.TypeEntries.Length; i++ )
            {
                UpdateTypeEntry typeDelta = snapshot.TypeEntries[i];
                ManagedTypeId typeId = typeDelta.TypeId;
                uint assId = typeDelta.AssemblyId;

                // Each assembly id is registered with the owner on every update, before its types
                // are looked up.
                Owner.RegisterAssembly(assId);

                // Get the type corresponding to the raw type.
                if (!typeEntryMap.TryGetValue(new TypeKey(typeId, assId), out RealTimeTypeEntry realTimeEntry))
                {
                    ManagedType managedType = Owner.Process.GetManagedType(typeId);
                    TypeDescriptor descriptor = Owner.Process.GetTypeDescriptor(managedRuntime, assId);
                    realTimeEntry = new RealTimeTypeEntry(managedType, accumulatedReportTimeCount, descriptor);

                    addedTypes.Add(realTimeEntry);
                    ReplaceTypeEntry(realTimeEntry);
                }

                realTimeEntry.AddData( ref typeDelta );
                updatedSize += typeDelta.SizeChange;
            }

            totalInstanceCount = 0;
            ownedSize = 0;
			this.unownedCount = 0;
			unownedSize = 0;

			foreach(RealTimeTypeEntry entry in typeEntryMap.Values)
			{
				// Only the plain data buffer is padded here, because this path adds nothing to the
				// accumulated or pause buffers.
				if(entry.DeltaBuffer.ExpandedTotalCount < deltaBufferCount)
				{
					entry.AddEmptyData();
				}

				RealTimeTypeSummaryEntry summaryEntry = GetSummaryEntry(accumulatedReportTimeCount,
					entry.Descriptor);
				summaryEntry.AddTypeEntry(entry);

				if(Owner.IsOwnedEntry(entry))
				{
					this.totalInstanceCount += entry.InstanceCount;
					this.ownedSize += entry.Size;
				}
				else
				{
					this.unownedCount += entry.InstanceCount;
					this.unownedSize += entry.Size;
				}
			}

			foreach(RealTimeTypeSummaryEntry entry in this.summaryMap.Values)
			{
				entry.FixAccumulatedSeconds();

				this.totalInstanceCount += entry.InstanceCount;
				this.ownedSize += entry.Size;
			}

			this.totalInstanceCount += this.runtimeEntry.InstanceCount;
			this.ownedSize += this.runtimeEntry.Size;
		}

		/// <summary>
		/// Created lazily with the current report count and registered with the owner once, on
		/// first use of the assembly id.
		/// </summary>
		RealTimeTypeSummaryEntry GetSummaryEntry( int accumulatedReportTimeCount, TypeDescriptor assembly )
		{
			uint assId = assembly.AssemblyId;
            if(!summaryMap.TryGetValue(assId, out RealTimeTypeSummaryEntry entry))
            {
                entry = new RealTimeTypeSummaryEntry(accumulatedReportTimeCount, assembly);
                summaryMap.Add(assId, entry);
                Owner.AddSummaryEntry(entry);
            }
			return entry;
		}

		internal int TotalInstanceCount
		{
			get
			{
				return totalInstanceCount;
			}
		}

		internal override int OwnedSize
		{
			get
			{
				return ownedSize;
			}
		}

        internal int UnownedCount
		{
			get
			{
				return unownedCount;
			}
		}

        internal override int UnownedSize
        {
			get
			{
				return unownedSize;
			}
		}

		/// <summary>
		/// Rebuilds only the size for the requested side; totalInstanceCount and unownedCount are
		/// left unchanged.
		/// </summary>
		internal override void ResetCounts(bool owned)
		{
			// Get the new total values.
			if(owned)
			{
				this.ownedSize = 0;
			}
			else
			{
				this.unownedSize = 0;
			}

			// Summaries and the runtime entry count as owned, so they are reduced only on the
			// owned side.
			if(owned)
			{
				foreach(RealTimeTypeSummaryEntry entry in summaryMap.Values)
				{
					entry.ReduceReferenceCount();
					this.ownedSize += entry.Size;
				}

				this.runtimeEntry.ReduceReferenceCount();
				this.ownedSize += this.runtimeEntry.Size;
			}

			foreach(RealTimeTypeEntry typeEntry in typeEntryMap.Values)
			{
				// Only type entries whose ownership matches the requested side are reduced and
				// summed.
				if (Owner.IsOwnedEntry(typeEntry) == owned)
				{
					typeEntry.ReduceReferenceCount();

					if(owned)
					{
						this.ownedSize += typeEntry.Size;
					}
					else
					{
						this.unownedSize += typeEntry.Size;
					}
                }
			}
		}

        /// <summary>
        /// Moves the start of the data window to beginTimeIndex. Owned data is trimmed at the begin
        /// indices and unowned type entries at the end indices, and only the sizes are rebuilt.
        /// </summary>
        internal override void ShiftWindow( int beginTimeIndex, int endTimeIndex )
        {
            this.ownedSize = 0;
            this.unownedSize = 0;

            // Reduce the report index, so that we only use data after previous report.
            if( beginTimeIndex > reportTimes.LinearIndexBase )
                reportTimes.LinearIndexBase = beginTimeIndex;

            int gcBeginTimeIndex = gcPauseIntervals.LinearIndexBase;
            // Advances the base past every GC stamp below beginTimeIndex, and stops once Count
            // reaches zero. Example: stamps [1,3,6,8] at base 0 and beginTimeIndex 4 move the base
            // to 2.
            while( gcPauseIntervals.Count > 0 && gcPauseIntervals[gcBeginTimeIndex] < beginTimeIndex)
            {
                gcBeginTimeIndex++;
                gcPauseIntervals.LinearIndexBase = gcBeginTimeIndex;
            }

            int gcEndTimeIndex = gcPauseIntervals.LinearIndexBase;

            // Finds the first GC position stamped at or after endTimeIndex; with the stamps above
            // and endTimeIndex 7 it stops at 3.
            while( gcEndTimeIndex < gcPauseIntervals.TotalCount && gcPauseIntervals[gcEndTimeIndex] < endTimeIndex )
                gcEndTimeIndex++;

            int fullGcBeginTimeIndex = fullGcPauseIntervals.LinearIndexBase;
            // Same trimming for the full-GC stamps, which can be fewer than the GC stamps.
            while( fullGcPauseIntervals.Count > 0 && fullGcPauseIntervals[fullGcBeginTimeIndex] < beginTimeIndex )
            {
                fullGcBeginTimeIndex++;
                fullGcPauseIntervals.LinearIndexBase = fullGcBeginTimeIndex;
            }

            int fullGcEndTimeIndex = fullGcPauseIntervals.LinearIndexBase;

            while( fullGcEndTimeIndex < fullGcPauseIntervals.TotalCount && fullGcPauseIntervals[fullGcEndTimeIndex] < endTimeIndex )
                fullGcEndTimeIndex++;

            // The runtime entry and summaries count as owned, so they are cut at the begin
            // indices.
            this.runtimeEntry.ReduceReportCount( beginTimeIndex, gcBeginTimeIndex, fullGcBeginTimeIndex );
            this.ownedSize += this.runtimeEntry.Size;

            foreach(RealTimeTypeSummaryEntry entry in summaryMap.Values)
            {
                entry.ReduceReportCount( beginTimeIndex, gcBeginTimeIndex, fullGcBeginTimeIndex );
                this.ownedSize += entry.Size;
            }

            foreach( RealTimeTypeEntry entry in typeEntryMap.Values )
            {
                if( Owner.IsOwnedEntry(entry) )
                {
                    entry.ReduceReportCount( beginTimeIndex, gcBeginTimeIndex, fullGcBeginTimeIndex );
                    this.ownedSize += entry.Size;
                }
                else
                {
                    // Unowned entries are cut at the end indices instead of the begin indices.
                    entry.ReduceReportCount( endTimeIndex, gcEndTimeIndex, fullGcEndTimeIndex );
                    this.unownedSize += entry.Size;
                }

            }
        }

        /// <summary>
        /// Returns the values of the map held now; a full ReadReport replaces the map, so a
        /// collection fetched earlier will not show later entries.
        /// </summary>
        public ICollection<RealTimeTypeEntry> TypeEntries
        {
            get
            {
                return typeEntryMap.Values;
            }
        }

        public ICollection<RealTimeTypeSummaryEntry> SummaryEntries
        {
            get
            {
                return summaryMap.Values;
            }
        }
    }
}
