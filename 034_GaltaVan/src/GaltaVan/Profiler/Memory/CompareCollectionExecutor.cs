/*
 * Drives one snapshot collection for a profiler comparison, in a fixed order. BeginCollectSnapshot
 * opens the collection and initializes in-process collection. Either WriteSnapshot overload then
 * stores snapshot data into the comparison's active session. EndCollectSnapshot closes the
 * collection and either reinitializes in-process collection or restarts it from the new and
 * previous snapshots. The inSnapshotCollection flag enforces this order, and
 * CreateStoreClosingStep registers the progress ops that WriteSnapshot and EndCollectSnapshot
 * later start.
 */
using System;
using System.IO;
using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    class CompareCollectionExecutor : CollectionExecutorBase
    {
        readonly ProfilerComparison Comparison;

        /// <summary>
        /// Set by BeginCollectSnapshot and cleared by EndCollectSnapshot; it rejects a nested Begin
        /// and any WriteSnapshot outside an open collection.
        /// </summary>
        bool inSnapshotCollection;

        internal CompareCollectionExecutor( ProfilerComparison comparison )
        {
            this.Comparison = comparison;

        }
                
        /// <summary>
        /// These op identifiers are registered as child ops in CreateStoreClosingStep.
        /// WriteSnapshot later starts the finalizing op and EndCollectSnapshot starts the restore
        /// op.
        /// </summary>
        internal static readonly OpId FinalizingSnapshotCollection = new OpId( "FinalizingSnapshotCollection" );
        internal static readonly OpId RestorePreviousSnapshot = new OpId( "RestorePreviousSnapshot" );

        internal override void BeginCollectSnapshot()
        {
            // A second Begin before End throws rather than reinitializing in the middle of a
            // collection.
            if (inSnapshotCollection)
                throw new InvalidOperationException(
                    $"{nameof(BeginCollectSnapshot)} must be followed by a call to {nameof(EndCollectSnapshot)}");

            inSnapshotCollection = true;

            Comparison.InitInProcessCollection();
        }

        internal override void CreateStoreClosingStep(
            OpInfoToken collectionHandle,
            long totalWork,
            bool compareData)
        {
            base.CreateStoreClosingStep(collectionHandle, totalWork, compareData);

            // Both child ops get the same totalWork weight, but the restore step is registered
            // only when compareData is true.
            collectionHandle.AddChildOp(FinalizingSnapshotCollection, totalWork);

            if (compareData)
                collectionHandle.AddChildOp(RestorePreviousSnapshot, totalWork);
        }

        internal override void WriteSnapshot(
            WriteSnapshotDataArgs writeSnapshotArgs,
            OpInfoToken parentToken )
        {
            if (!inSnapshotCollection)
                throw new InvalidOperationException(
                    $"{nameof(BeginCollectSnapshot)} must be called before {nameof(WriteSnapshot)}");

            var session = Comparison.ActiveSession;
            var snapshotData = writeSnapshotArgs.SnapshotData;
            // The snapshot must belong to the comparison's current session, so a null session or a
            // snapshot from another session throws before any file is opened.
            if (session == null || snapshotData.Session != session)
                throw new InvalidOperationException( "Snapshot streams must be read into the active session of the SnapshotData" );

            ProfiledProcess process = snapshotData.MainProcess;

            // Progress ops start on parentToken in this order: reading, investigating reachable
            // instances, saving temporary data, then finalizing.
            parentToken.StartChildOp(ReadingSnapshotData, "Reading snapshot data", false );

            var reachable = Comparison.ReachableLogAnalyzer;

            var clientInfo = writeSnapshotArgs.ProfilerInfoFromClient;
            var snapshotHandle = writeSnapshotArgs.SnapshotCollectionHandle;

            // One stream serves both stack-trace reading and reachable-object investigation, so
            // ReadStackTraces runs first and the stream stays open until ClearTemporary returns.
            using (FileStream snapshotStream = snapshotHandle.OpenReadStream(DataFileType.ProfilerLogRelative) )
            {
                this.ReadStackTraces(process, reachable, snapshotHandle, 
                    snapshotStream, snapshotData, writeSnapshotArgs.ProfilerLogHeader);

                parentToken.StartChildOp( InvestigatingReachableInstances, "Investigating reachable instances", false );

                // The statistics options are set on the analyzer before
                // InvestigateReachableObjects so that they apply to this pass, and field
                // statistics are keyed to the snapshot's processor architecture.
                reachable.EnableTypeStatistics( writeSnapshotArgs.SnapshotData.TypeStatisticsEnabled );
           
                reachable.EnableFieldStatistics( snapshotData.GetProcessorArchitecture() );

                this.InvestigateReachableObjects( 
                    snapshotHandle,
                    snapshotStream, 
                    this.Comparison.ReachableLogAnalyzer,
                    writeSnapshotArgs.SnapshotData );

                parentToken.StartChildOp(SavingTemporarySnapshotData, "Saving temporary snapshot data", false );

                // The store is disposed as soon as the write returns, so the write finishes before
                // ClearTemporary discards the analyzer's temporary data.
                using ( var store = new FinalizingSessionDataStore( session, session.SessionFile, session.SessionData.Compression ) )
                {
                    store.WriteSnapshotData( writeSnapshotArgs.SnapshotData, reachable, clientInfo );
                }

                parentToken.StartChildOp( FinalizingSnapshotCollection, "Finalizing snapshot collection", false );
                
                Comparison.ReachableLogAnalyzer.ClearTemporary( parentToken );

            }

            // Run state is updated only after the stream is closed, so an exception in any earlier
            // step skips this update.
            this.Comparison.ProfilerInfo.UpdateRunState(writeSnapshotArgs.ProfilerInfoFromClient);

        }

        /// <summary>
        /// This overload writes data that has already been read in: it looks the process up in the
        /// session by the header's ProcessId, does not check which session the data belongs to, and
        /// reads no stream.
        /// </summary>
        internal override void WriteSnapshot(
            ProcessSnapshotHeader header,
            VersionedObjectArena profilerLogArena,
            AllocationInfos allocationInfos,
            OpInfoToken collectionToken)
        {
            if (!inSnapshotCollection)
                throw new InvalidOperationException($"{nameof(BeginCollectSnapshot)} must be called before {nameof(WriteSnapshot)}");

            var session = Comparison.ActiveSession;
            if (session == null)
                throw new InvalidOperationException( "Snapshot streams must be read into the active session.");

            ProfiledProcess process = session.GetProcess(header.ProcessId);

            var reachable = Comparison.ReachableLogAnalyzer;

            using ( var store = new FinalizingSessionDataStore( session,  session.SessionFile, session.SessionData.Compression ) )
            {
                store.WriteSnapshotData(process, header, profilerLogArena, reachable, allocationInfos, collectionToken);
            }
        }

        internal override void EndCollectSnapshot(
            SnapshotData newSnapshot, 
            SnapshotData previousSnapshot,
            OpInfoToken token )
        {
            // The flag is cleared first, so a later BeginCollectSnapshot is allowed even if the
            // restore below throws.
            this.inSnapshotCollection = false;

            if (newSnapshot != null)
            {
                // A null or Empty new snapshot reinitializes collection. Otherwise a non-null,
                // non-Empty previous snapshot is restored first, and then collection restarts from
                // the new and previous snapshots.
                if (newSnapshot == SnapshotData.Empty)
                {
                    Comparison.InitInProcessCollection();
                }
                else
                {
                    if( previousSnapshot != null && previousSnapshot != SnapshotData.Empty )
                    {
                        token.StartChildOp( RestorePreviousSnapshot, "Restoring previous snapshot", ProgressType.Unknown, false );
                        this.ContainResources( previousSnapshot, token );
                    }

                    // A null previous snapshot is replaced with SnapshotData.Empty, so
                    // RestartInProcessCollection never receives null.
                    Comparison.RestartInProcessCollection( newSnapshot, previousSnapshot ?? SnapshotData.Empty, token );
                }
            }
            else
            {
                Comparison.InitInProcessCollection();
            }
        }        

        /// <summary>
        /// Restores the specified snapshot data into its session.
        /// </summary>
        /// <param name="snapshot">The snapshot data to restore.</param>
        /// <param name="token">OpInfoToken for the operation.</param>
        /// <returns>The restored snapshot data, or <see cref="SnapshotData.Empty"/> if there is nothing to restore.</returns>
        SnapshotData ContainResources( SnapshotData snapshot, OpInfoToken token )
        {
            // The restore goes through the snapshot's own session data, with null as the second
            // argument. EndCollectSnapshot ignores the returned value.
            if (snapshot != null && snapshot != SnapshotData.Empty)
            {
                snapshot.Session.SessionData.RestoreSnapshot(snapshot, null, Comparison.ReachableLogAnalyzer, Comparison.ProfilerInfo, token);
                return snapshot;
            }
            else
                return SnapshotData.Empty;
        }
    }
}
