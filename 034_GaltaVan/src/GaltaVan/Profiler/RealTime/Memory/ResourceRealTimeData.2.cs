/*
 * Keeps the real-time resource entries for one profiled process, keyed by resource id plus context
 * id, and one summary entry per context id. Read fills or updates both maps from a protocol
 * message, and Write serializes them, filtering resources by an instance-id map on full writes.
 * ProcessSdgRealTimeData merges a batch of incoming entries, then rebuilds the detail and summary
 * totals from every stored entry. EnableFullUpdates and ClearDelta change the entries' deltas and
 * recount the instance totals. New entries are also registered with the owning FullRealTimeData,
 * so both sides must see the same entries.
 */
namespace GaltaVan.Profiler.RealTime.Memory
{
    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler.Runtime;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ResourceRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ResourceRealTimeData" /> class.
        /// </summary>
        /// <param name="owner">The real time data owner.</param>
        internal ResourceRealTimeData( FullRealTimeData owner )
            : base( owner )
        {
            // The same resource seen in two contexts gets two entries, while summaries are keyed
            // by context id alone.
            resourceEntries = new Dictionary<ResourceKey, RealTimeResourceEntry>( 250 );
            summaryEntries = new Dictionary<uint, RealTimeResourceSummaryEntry>();
        }

        internal void Read( ProtocolMessageReader reader, bool full, int globalCount, RealTimeMessage data )
        {
            ProfiledProcess process = this.Owner.Process;

            // Captured once so every entry read from this message gets the same report-time count,
            // which comes from the owner's ReportTimes.
            int reportTime = this.AccumulatedReportTimes.TotalCount;

            int count = reader.Read7BitInt();
            // A non-full message replaces the map, so only entries in this message survive; each
            // then goes through the creation path below and is registered with the owner again.
            if ( !full )
                this.resourceEntries = new Dictionary<ResourceKey, RealTimeResourceEntry>( count );
            for ( int i = 0; i < count; i++ )
            {
                uint resourceId = reader.ReadUInt32();
                uint contextId = reader.ReadUInt32();

                // Looked up for every record, though the context is only used when a new entry is
                // created.
                RuntimeContext context = process.GetResourceContext( null, contextId );
                ResourceKey key = new ResourceKey( resourceId, contextId );
                RealTimeResourceEntry profiledInfo;
                if ( !resourceEntries.TryGetValue( key, out profiledInfo ) )
                {
                    UnmanagedResource resource = process.GetUnmanagedResource( resourceId );

                    // With a message object, an unknown id gets a placeholder resource and is
                    // queued for refresh; without one, the stream is treated as invalid and
                    // reading stops with an exception.
                    if ( resource == null )
                    {
                        if ( data != null )
                        {
                            resource = process.AddUnitializedUnmanagedResource( resourceId );
                            data.ResourceIdsToRefresh.Add( resourceId );
                        }
                        else
                        {
                            throw new IOException( "Unknown real-time resourceId: " + resourceId );
                        }
                    }

                    profiledInfo = new RealTimeResourceEntry( context, resource );
                    resourceEntries.Add( key, profiledInfo );

                    if ( data != null )
                    {
                        data.InstanceSetEntries.Add( profiledInfo );
                    }

                    this.Owner.AddToInstanceSetEntry( profiledInfo );
                }

                // Existing and new entries alike read their payload, record the report time, and
                // are passed to the owner's RemoveUnusedResource.
                profiledInfo.Read( reader, full, globalCount );
                profiledInfo.AddReportTimes( reportTime );
                Owner.RemoveUnusedResource( profiledInfo.Resource );
            }

            // The summary block follows the resource block in the same stream and uses the same
            // full/non-full replacement rule.
            int summaryCount = reader.Read7BitInt();
            if ( !full )
                this.summaryEntries = new Dictionary<uint, RealTimeResourceSummaryEntry>( summaryCount );

            for ( int i = 0; i < summaryCount; i++ )
            {
                uint contextId = reader.ReadUInt32();
                RuntimeContext context = process.GetResourceContext( null, contextId );

                RealTimeResourceSummaryEntry summaryEntry;
                if ( !summaryEntries.TryGetValue( contextId, out summaryEntry ) )
                {
                    summaryEntry = new RealTimeResourceSummaryEntry( context );
                    summaryEntries.Add( contextId, summaryEntry );
                    this.Owner.AddToInstanceSummaryEntry( summaryEntry );
                }

                summaryEntry.Read( reader, full, globalCount );
                summaryEntry.AddReportTimes( reportTime );
            }
        }

        /// <summary>
        /// Gets the real time resource entries.
        /// </summary>
        public ICollection<RealTimeResourceEntry> ResourceEntries
        {
            get
            {
                // This is the dictionary's live value view; a view taken before a non-full Read
                // still shows the replaced dictionary.
                return this.resourceEntries.Values;
            }
        }

        /// <summary>
        /// Gets the real time resource summary entries.
        /// </summary>
        public ICollection<RealTimeResourceSummaryEntry> SummaryEntries
        {
            get
            {
                return this.summaryEntries.Values;
            }
        }

        internal void ProcessSdgRealTimeData(
            SdgRealTimeData theRealtimeData,
            List<RealTimeInstanceSetEntry> newInstanceSetEntries )
        {
            int reportTime = this.Owner.ReportTimes.TotalCount;
            // For example, 5 report times give lastIndex 4; with none yet, lastIndex is -1. New
            // entries and summaries are created at this index.
            int lastIndex = reportTime - 1;

            for ( int i = 0; i < theRealtimeData.Entries.Length; i++ )
            {
                SdgRTD sdgEntry = theRealtimeData.Entries[i];
                uint resourceId = sdgEntry.ResourceId;
                uint contextId = sdgEntry.ContextId;

                this.Owner.AddRuntimeContext( contextId );
                ProfiledProcess prof = this.Owner.Process;

                ResourceKey key = new ResourceKey( resourceId, contextId );

                RealTimeResourceEntry profiledInfo;
                // Unlike Read, an unknown resource id never fails here: a placeholder resource is
                // always created.
                if ( !resourceEntries.TryGetValue( key, out profiledInfo ) )
                {
                    UnmanagedResource resource = prof.GetUnmanagedResource( resourceId );
                    if ( resource == null )
                        resource = prof.AddUnitializedUnmanagedResource( resourceId );

                    RuntimeContext context = prof.GetResourceContext( null, contextId );

                    profiledInfo = new RealTimeResourceEntry( resource, lastIndex, context );
                    // The caller's list receives only entries created in this call, while
                    // AddToResourceEntries registers them with the owner and the map.
                    newInstanceSetEntries.Add( profiledInfo );

                    AddToResourceEntries( profiledInfo );
                }

                profiledInfo.UpdateSdgRealTime( ref sdgEntry );
            }

            // Totals are rebuilt from scratch over all stored entries, not just those in this
            // batch.
            this.detailExpectedBytes = 0;
            this.detailTotalInstances = 0;
            this.summaryExpectedBytes = 0;
            this.summaryTotalInstances = 0;

            foreach ( RealTimeResourceEntry profiledInfo in resourceEntries.Values )
            {
                // An entry whose delta buffer covers fewer report times than now exists, for
                // example 4 against 5, did not arrive in this round and gets RemoveRuntime. It is
                // still counted in its summary and in the totals below.
                if ( profiledInfo.DeltaBuffer.ExpandedTotalCount < reportTime )
                {
                    profiledInfo.RemoveRuntime();
                }

                RuntimeContext context = profiledInfo.RuntimeContext;

                var summaryEntry = GetSummaryEntry( lastIndex, context );
                summaryEntry.Process( profiledInfo );

                // Owner-process entries count toward the detail totals, all others toward the
                // summary totals.
                if ( this.Owner.IsOwnerProcess( profiledInfo ) )
                {
                    this.detailExpectedBytes += profiledInfo.ExpectedBytes;
                    this.detailTotalInstances += profiledInfo.TotalInstances;
                }
                else
                {
                    this.summaryExpectedBytes += profiledInfo.ExpectedBytes;
                    this.summaryTotalInstances += profiledInfo.TotalInstances;
                }
            }

            // Runs after every resource entry has been passed to its summary, so FinishProcessing
            // sees the complete set. Summary totals always go into the detail counters.
            foreach ( RealTimeResourceSummaryEntry summaryEntry in summaryEntries.Values )
            {
                summaryEntry.FinishProcessing();

                this.detailExpectedBytes += summaryEntry.ExpectedBytes;
                this.detailTotalInstances += summaryEntry.TotalInstances;
            }
        }

        /// <summary>
        /// Finds or lazily creates the summary for a context, registering new ones with the owner.
        /// Read uses a different constructor that takes no index.
        /// </summary>
        private RealTimeResourceSummaryEntry GetSummaryEntry( int lastIndex, RuntimeContext context )
        {
            uint contextId = context.Id;
            RealTimeResourceSummaryEntry summaryEntry;
            if ( !summaryEntries.TryGetValue( contextId, out summaryEntry ) )
            {
                summaryEntry = new RealTimeResourceSummaryEntry( lastIndex, context );
                summaryEntries.Add( contextId, summaryEntry );
                this.Owner.AddToInstanceSummaryEntry( summaryEntry );
            }

            return summaryEntry;
        }

        private void AddToResourceEntries( RealTimeResourceEntry profiledInfo )
        {
            this.Owner.AddToInstanceSetEntry( profiledInfo );

            // The indexer overwrites an existing key instead of throwing as Add would, and the key
            // is rebuilt from the entry's own resource and context ids.
            resourceEntries[new ResourceKey( profiledInfo.Resource.Id, profiledInfo.RuntimeContext.Id )] = profiledInfo;
        }

        public override TimeCollection AccumulatedReportTimes
        {
            get
            {
                return this.Owner.ReportTimes;
            }
        }

        internal override int DetailTotalInstances
        {
            get
            {
                return this.detailTotalInstances;
            }
        }

        internal override int SummaryTotalInstances
        {
            get
            {
                return summaryTotalInstances;
            }
        }

        /// <summary>
        /// Only instance totals are recounted here; expected-byte totals are left as they are.
        /// Summaries always take detailDelta, and resource entries take detailDelta or summaryDelta
        /// according to whether they belong to the owner process.
        /// </summary>
        internal override void EnableFullUpdates( int detailDelta, int summaryDelta )
        {
            this.detailTotalInstances = 0;
            this.summaryTotalInstances = 0;

            foreach ( RealTimeResourceSummaryEntry summaryEntry in this.summaryEntries.Values )
            {
                summaryEntry.AddDelta( detailDelta, 0, 0 );
                this.detailTotalInstances += summaryEntry.TotalInstances;
            }

            foreach ( RealTimeResourceEntry resourceEntry in this.resourceEntries.Values )
            {
                if ( Owner.IsOwnerProcess( resourceEntry ) )
                {
                    resourceEntry.AddDelta( detailDelta, 0, 0 );
                    this.detailTotalInstances += resourceEntry.TotalInstances;
                }
                else
                {
                    resourceEntry.AddDelta( summaryDelta, 0, 0 );
                    this.summaryTotalInstances += resourceEntry.TotalInstances;
                }
            }
        }

        /// <summary>
        /// Only the selected side's counter is reset and rebuilt, so the other total keeps its
        /// previous value.
        /// </summary>
        internal override void ClearDelta( bool detailed )
        {
            if ( detailed )
            {
                this.detailTotalInstances = 0;
            }
            else
            {
                this.summaryTotalInstances = 0;
            }

            if ( detailed )
            {
                // Summary entries belong to the detail side, so they are cleared only on a
                // detailed pass.
                foreach ( RealTimeResourceSummaryEntry summaryEntry in this.summaryEntries.Values )
                {
                    summaryEntry.ClearDelta();

                    this.detailTotalInstances += summaryEntry.TotalInstances;
                }
            }

            foreach ( RealTimeResourceEntry resourceEntry in this.resourceEntries.Values )
            {
                // Selects owner-process entries when detailed is true and all other entries when
                // it is false.
                if ( Owner.IsOwnerProcess( resourceEntry ) == detailed )
                {
                    resourceEntry.ClearDelta();

                    if ( detailed )
                    {
                        this.detailTotalInstances += resourceEntry.TotalInstances;
                    }
                    else
                    {
                        this.summaryTotalInstances += resourceEntry.TotalInstances;
                    }
                }
            }
        }

        internal void Write( BinaryWriter writer, bool full, int globalCount, IDictionary<uint, int> instanceIdsDict )
        {
            int resourceCount;

            // On a full write, only resources whose id is in instanceIdsDict are counted. For
            // example, 3 entries with 2 ids present write 2, and one id in two contexts counts
            // twice. A null or empty map gives 0, so the loop below never reads it.
            if ( full )
            {
                resourceCount = 0;
                if ( instanceIdsDict != null && instanceIdsDict.Count > 0 )
                {
                    foreach ( KeyValuePair<ResourceKey, RealTimeResourceEntry> resourceEntry in this.resourceEntries )
                    {
                        if ( instanceIdsDict.ContainsKey( resourceEntry.Key.Id ) )
                            resourceCount++;
                    }
                }
            }
            else
            {
                resourceCount = this.resourceEntries.Count;
            }

            // The count is computed before any entry is written because it precedes the entries in
            // the output.
            writer.Write( resourceCount );
            if ( resourceCount > 0 )
            {
                foreach ( KeyValuePair<ResourceKey, RealTimeResourceEntry> resourceEntry in this.resourceEntries )
                {
                    int parentInstanceId = 0;

                    // The short-circuit keeps instanceIdsDict untouched on non-full writes, where
                    // parentInstanceId stays 0. On full writes the mapped value becomes the parent
                    // instance id.
                    if ( !full || instanceIdsDict.TryGetValue( resourceEntry.Key.Id, out parentInstanceId ) )
                    {
                        writer.Write( resourceEntry.Key.Id );
                        writer.Write( resourceEntry.Key.Context );
                        resourceEntry.Value.Write( writer, full, parentInstanceId );
                    }
                }
            }

            // Every summary is written regardless of full, using globalCount.
            int summaryCount = this.summaryEntries.Count;
            writer.Write( summaryCount );
            foreach ( KeyValuePair<uint, RealTimeResourceSummaryEntry> summaryEntry in this.summaryEntries )
            {
                writer.Write( summaryEntry.Key );
                summaryEntry.Value.Write( writer, full, globalCount );
            }
        }

        private Dictionary<ResourceKey, RealTimeResourceEntry> resourceEntries;
        private Dictionary<uint, RealTimeResourceSummaryEntry> summaryEntries;

        private int detailExpectedBytes;
        private int summaryExpectedBytes;

        /// <summary>
        /// The detail total holds owner-process entries plus all summaries, and the summary total
        /// holds the rest. Both are rebuilt by ProcessSdgRealTimeData, EnableFullUpdates and
        /// ClearDelta.
        /// </summary>
        private int detailTotalInstances;
        private int summaryTotalInstances;
    }
}
