/*
 * Keeps one remote session's sync data up to date and downloads the data streams it lists into
 * temporary streams. GetSessionSyncDataAsync and UpdateSessionSyncDataAsync fetch sync data, and
 * ProcessNewSessionSyncData merges it and wakes any waiting download. DownloadStreamsAsync starts
 * one DownloadController at a time and a background loop in KickOffDownloader: each pass rebuilds
 * the download set from the current sync data, downloads one stream, or waits for more data when
 * streams are missing. When nothing is left, the request's task completes with a DataSessionData
 * whose DataStreamsData reads zip entries out of the downloaded temp streams. Shared state is
 * guarded by syncObj, and SyncDataAndStreamsApplied should be called once the result has been
 * applied so temp streams are released.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Presenters;
    using GaltaVan.Profiler.Remote;
    using GaltaVan.Profiler.Remote.Client;
    using GaltaVan.Profiler.Remote.Services;
    using GaltaVan.Threading;
    using GaltaVan.Util;
    using System.Diagnostics;
    using Ionic.Zip;

    /// <summary>
    /// Downloads session data for a single session. 
    /// </summary>
    /// <remarks>
    /// <para>Each <see cref="SessionSyncDownloader"/> has a <see cref="GetSessionSyncDataAsync(int, int)"/> 
    /// method that can be used to retrieve the <see cref="SessionSyncData"/>. After the session data has been 
    /// downloaded the <see cref="DownloadStreamsAsync"/> method can be called to download all missing data 
    /// streams, e.g. allocation data for allocation counting sessions.
    /// </para>
    /// <para>It's expected that each <see cref="SessionSyncDownloader"/> instance is connected to 
    /// a <see cref="RemoteAgentConnector"/>. The connection state will be monitored and no service calls
    /// will be attempted unless the remote session service is connected.
    /// </para>
    /// </remarks>
    internal class SessionSyncDownloader : IDisposable
    {
        private readonly ILogger logger;
        /// <summary>
        /// The active download request, or null when idle; DownloadStreamsAsync refuses to start
        /// while it is set, and KickOffDownloader clears it whenever a request completes, faults or
        /// is cancelled.
        /// </summary>
        private DownloadController currentDownloader;
        private SessionId sessionId;
        private RemoteAgentConnector connector;
        private SessionSyncData sessionSyncData;
        /// <summary>
        /// Per-stream download state keyed by stream id; it outlives each controller, so a stream
        /// finished by one request is not downloaded again by the next, and a stream left in Error
        /// is retried by a later request.
        /// </summary>
        private Dictionary<Guid, DownloadStream> allStreams = new Dictionary<Guid, DownloadStream>();

        /// <summary>
        /// Flags recording which parts of each snapshot have been applied;
        /// SyncDataAndStreamsApplied ORs new flags in, so flags only accumulate, and an absent key
        /// reads as None.
        /// </summary>
        private Dictionary<int, SnapshotDownloadState> snapshotDownloadStates = new Dictionary<int, SnapshotDownloadState>();

        /// <summary>
        /// Completion sources of tasks returned by WaitForDataAsync; AwakeWaiters and
        /// SyncStreamAvailable complete and clear them, and a cancellation callback removes its own
        /// entry.
        /// </summary>
        private List<TaskCompletionSource<object>> synCompletionSources = new List<TaskCompletionSource<object>>();

        private object syncObj = new object();
        /// <summary>
        /// Set whenever sync data, stream availability or the connection changes, and cleared at
        /// the start of each scan in KickOffDownloader; WaitForDataAsync returns at once while it
        /// is set, so a change landing between a scan and the wait is not missed.
        /// </summary>
        private bool changedSinceScan;

        /// <summary>
        /// Fed with (elapsed seconds, bytes written) pairs by ProcessStream; its AverageY is shown
        /// as the KB/sec figure in CalculateProgress.
        /// </summary>
        private MovingAverageCalculator calc = new MovingAverageCalculator(10);
        /// <summary>
        /// Time base for the rate average; it runs only while DownloadStreamAsync is transferring a
        /// stream and is reset at the start of each loop pass.
        /// </summary>
        private Stopwatch calcTimer = new Stopwatch();

        internal SessionSyncDownloader( SessionId sessionId, RemoteAgentConnector connector )
        {
            // The session id is part of the logger name, so each session's downloader logs under
            // its own name.
            this.logger = LoggerManager.GetLogger( "-GaltaVan.Profiler.Remote.Client.SessionSyncDownloader." + sessionId );

            this.sessionId = sessionId;
            this.connector = connector;
            this.connector.Connect();
            // A later Connected event wakes any download loop waiting for data, so it rescans once
            // the connection is back.
            this.connector.Connected += connector_Connected;

            // Each reset of the calculator in this class is followed by this same zero delta, so
            // every measurement starts from the same initial point.
            this.calc.AddDelta( 0, 0 );
        }

        private static readonly OpId DownloadUpdateOpId = new OpId();

        private void connector_Connected( object sender, EventArgs e )
        {
            this.AwakeWaiters();
        }

        /// <summary>
        /// Retrieves the sync data from the remote session and merges it with the current sync data.
        /// </summary>
        internal async Task UpdateSessionSyncDataAsync( OpInfoToken opInfo )
        {
            IProfilerSessionServiceClient sessionService = connector.SessionService;
            if(sessionService != null)
            {
                try
                {
                    logger.Info( "UpdateSessionSyncDataAsync: GetSessionSyncData" );
                    
                    // Wraps the Begin/End service pair in a task, passing the local
                    // SyncChangeCount, or 0 before any data exists.
                    var tempResult =
                        await Task.Factory.FromAsync<SessionId, int, SessionSyncData>(
                            sessionService.BeginGetSessionSyncData,
                            sessionService.EndGetSessionSyncData,
                            sessionId,
                            sessionSyncData != null ? sessionSyncData.SyncChangeCount : 0,
                            null );

                    // Cancellation is checked after the reply arrives, so a cancelled operation
                    // discards the reply instead of merging it.
                    opInfo.CheckCancelled();

                    logger.Info( "UpdateSessionSyncDataAsync: SessionSyncData retrieved, updating." );

                    ProcessNewSessionSyncData( tempResult);
                }
                catch ( Exception x)
                {
                    logger.Warn("Failed to retrieve session sync data", x);
                    if ( sessionSyncData == null && !( x is OperationCanceledException ) )
                        throw;
                }
            }
        }

        /// <summary>
        /// Gets the current sync data.
        /// </summary>
        /// <param name="currentSyncChangeCount">Sync changes count in the caller's sync data.
        /// The sessions sync data will only be updated if this count is greater than the current sync data change count.
        /// </param>
        /// <param name="currentStreamsSyncChangeCount">Streams sync changes count in the caller's sync data.
        /// The sessions sync data will only be updated if this count is greater than the current stream sync data change count.
        /// </param>
        internal async Task<SessionSyncData> GetSessionSyncDataAsync( int currentSyncChangeCount, int currentStreamsSyncChangeCount )
        {
            logger.Info( String.Format( "GetSessionSyncDataAsync({0},{1})", currentSyncChangeCount, currentStreamsSyncChangeCount ) );

            bool needUpdate;
            lock ( syncObj )
            {
                needUpdate = sessionSyncData == null
                    || currentSyncChangeCount > sessionSyncData.SyncChangeCount
                    || sessionSyncData.StreamsInfo == null
                    || currentStreamsSyncChangeCount > sessionSyncData.StreamsInfo.SyncChangeCount;
            }

            if ( needUpdate )
            {
                logger.Info( "  GetSessionSyncDataAsync need update." );
                // Task.Run with a Func<Task> returns a task that finishes with the inner refresh,
                // so errors from UpdateSessionSyncDataAsync surface here; the refresh uses an
                // empty token and cannot be cancelled by this caller.
                await Task.Run( new Func<Task>( this.RefreshSessionSyncDataAsync ) ).ConfigureAwait( false );
            }

            lock ( syncObj )
            {
                return sessionSyncData;
            }
        }

        /// <summary>
        /// The first data received is stored as it is; later data is merged into the current copy,
        /// and waiters are woken after the lock is released.
        /// </summary>
        internal void ProcessNewSessionSyncData( SessionSyncData newData )
        {
            lock ( syncObj )
            {
                if ( sessionSyncData != null )
                {
                    var newSyncData = sessionSyncData.Merge( newData, logger );

                    this.sessionSyncData = newSyncData;
                }
                else
                    this.sessionSyncData = newData;
            }
            this.AwakeWaiters();
        }

        /// <summary>
        /// Marks a change and takes the waiter list under the lock, then completes the sources
        /// outside it so continuations never run while syncObj is held. TrySetResult is used
        /// because a source may already have been cancelled by its registered callback.
        /// </summary>
        private void AwakeWaiters()
        {
            TaskCompletionSource<object>[] tempCompletionSources = null;
            lock 
                ( syncObj)
            {
                changedSinceScan = true;
                tempCompletionSources = this.synCompletionSources.ToArray();
                this.synCompletionSources.Clear();
            }

            if ( tempCompletionSources != null && tempCompletionSources.Length > 0 )
            {
                logger.Info( "Awaking stream waiters" );
                foreach ( var source in tempCompletionSources )
                {
                    source.TrySetResult( null );
                }
            }
        }

        /// <summary>
        /// This method can be called when the synchronized data and streams have been applied,
        /// to update states.
        /// </summary>
        internal void SyncDataAndStreamsApplied( DataSessionData fullSyncData )
        {
            this.logger.Info( "SyncDataAndStreamsApplied" );

            Guard.NotNull( fullSyncData, "fullSyncData" );

            SessionSyncData sessionSyncData = fullSyncData.SyncData;
            lock ( this.syncObj )
            {
                if ( fullSyncData.DownloadStates != null )
                {
                    foreach ( var stateValue in fullSyncData.DownloadStates )
                    {
                        var currentState = this.GetSnapshotDownloadState( stateValue.Key );
                        var mergedState = stateValue.Value | currentState;
                        this.logger.Info( "New snapshot download state: " + stateValue.Key + "=" + mergedState );
                        this.snapshotDownloadStates[stateValue.Key] = mergedState;
                    }
                }

                foreach ( SessionStreamInfo item in sessionSyncData.StreamsInfo.AllStreams )
                {
                    DownloadStream downloadStream;
                    this.allStreams.TryGetValue( item.Id, out downloadStream );
                    if ( downloadStream != null )
                    {
                        // Forcing Finished keeps later scans in PopulateDownloadSet from
                        // downloading an already applied stream again.
                        if ( downloadStream.State != DownloadState.Finished )
                        {
                            this.logger.Warn( "  Applied stream not downloaded (?): " + item );
                            downloadStream.State = DownloadState.Finished;
                        }
                        
                        // After disposal the entry is Finished with no temp stream, so
                        // PopulateDownloadSet neither downloads it nor puts it into a later
                        // request's PopulatedStreams, and GetPopulatedStream returns null for it.
                        if ( downloadStream.TempStream != null)
                        {
                            this.logger.Info( "  Stream downloaded and applied (disposing): " + item );
                            downloadStream.TempStream.Dispose();
                            downloadStream.TempStream = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the stream with this id as available in the current sync data. Waiters are woken
        /// only on the false-to-true change; an unknown id, an already available stream or missing
        /// sync data leaves everything unchanged.
        /// </summary>
        internal void SyncStreamAvailable( Guid streamId )
        {
            TaskCompletionSource<object>[] tempCompletionSources = null;
            lock ( this.syncObj )
            {
                if ( sessionSyncData != null )
                {
                    foreach ( SessionStreamInfo item in sessionSyncData.StreamsInfo.AllStreams )
                    {
                        if ( item.Id == streamId )
                        {
                            if ( !item.IsAvailable )
                            {
                                item.IsAvailable = true;
                                changedSinceScan = true;
                                this.logger.Info( "Stream available: " + item );
                                tempCompletionSources = this.synCompletionSources.ToArray();
                                this.synCompletionSources.Clear();
                            }

                            break;
                        }
                    }
                }
            }

            if ( tempCompletionSources != null && tempCompletionSources.Length > 0 )
            {
                this.logger.Info( "Awaking stream waiters" );
                foreach ( var source in tempCompletionSources )
                {
                    source.TrySetResult( null );
                }
            }
        }

        /// <summary>
        /// Downloads all missing session streams.
        /// </summary>
        internal Task<DataSessionData> DownloadStreamsAsync( DownloadRequest request, OpInfoToken opInfo)
        {
            lock ( syncObj )
            {
                if ( currentDownloader != null)
                    throw new InvalidOperationException( "Already downloading sync streams." );

                calcTimer.Reset();
                calc.Reset();
                calc.AddDelta( 0, 0 );

                DownloadController controller = new DownloadController(request, calc, opInfo);
                this.currentDownloader = controller;
              
                // KickOffDownloader runs on this thread until its first await while this lock is
                // still held; Monitor locks are re-entrant, so its own lock statements do not
                // block here.
                this.KickOffDownloader( opInfo );
                return controller.CompletionSource.Task;
            }
        }

        /// <summary>
        /// The background loop behind DownloadStreamsAsync. Each pass rescans the sync data,
        /// downloads one not started stream (or else one in Error), waits when streams are missing,
        /// and otherwise completes the request. Cancellation cancels the task, remoting errors are
        /// logged and the loop retries, and any other error faults the task. Being async void, it
        /// reports anything it cannot hand to the task through ExceptionManager.
        /// </summary>
        private async void KickOffDownloader( OpInfoToken opInfo )
        {
            try
            {
                // A download can start before any sync data is fetched. A failed fetch with no
                // earlier sync data faults the request.
                if ( this.sessionSyncData == null ) 
                {
                    await this.UpdateSessionSyncDataAsync( opInfo );
                    opInfo.CheckCancelled();
                }

                while ( true)
                {
                    calcTimer.Reset();
                    // A null controller ends the loop.
                    var controller = this.currentDownloader;
                    DownloadStream failedStream = null;

                    try
                    {
                        if ( controller == null )
                            return;

                        lock ( syncObj )
                        {
                            // Cleared before scanning, so any change arriving after the scan makes
                            // the following WaitForDataAsync return at once.
                            changedSinceScan = false;
                            PopulateDownloadSet( controller);
                        }
                        // Streams never tried come first; streams in Error are retried only once
                        // no untried stream remains. AllDownloadStreams is a hash set, so which
                        // stream comes first within a state is not defined by any order.
                        failedStream = controller.AllDownloadStreams.FirstOrDefault( s => s.State == DownloadState.NotStarted );
                        if ( failedStream == null)
                        {
                            failedStream = controller.AllDownloadStreams.FirstOrDefault( s => s.State == DownloadState.Error );
                            if ( failedStream != null)
                                this.logger.Warn( String.Format("Retrying failed stream download: {0}", failedStream) );
                        }

                        if ( failedStream != null )
                            await this.DownloadStreamAsync( failedStream, currentDownloader.OpInfo );
                        else if ( controller.MissingStreams )
                        {
                            if ( controller.MissingStreams )
                                this.logger.Warn("Waiting for missing stream.");
                            opInfo.SetText( "Waiting for session data." );
                            // After the wait ends, the loop scans again with the updated sync
                            // data.
                            await this.WaitForDataAsync( opInfo );
                        }
                        else
                        {
                            // Clearing the controller under the lock lets a new
                            // DownloadStreamsAsync call start. The result holds the sync data, a
                            // view over the populated streams (including those finished in earlier
                            // requests whose temp streams are still kept) and the snapshot flags
                            // gathered for this request.
                            lock ( syncObj)
                            {
                                this.currentDownloader = null;
                                var streamsData = new DataStreamsData( this, controller.PopulatedStreams.Values);
                                controller.CompletionSource.SetResult( new DataSessionData( sessionSyncData, streamsData, controller.IncludeSnapshots) );
                            }

                            return;
                        }
                    }
                    catch ( OperationCanceledException)
                    {
                        // Reached from a cancelled CheckCancelled, download or wait anywhere in
                        // the pass.
                        lock ( syncObj )
                        {
                            this.currentDownloader = null;
                            controller.CompletionSource.TrySetCanceled();
                        }
                        return;
                    }
                    catch ( Exception ex )
                    {
                        // DownloadStreamAsync has already reset such a stream to NotStarted, so
                        // the next pass picks it up again.
                        if ( ex.IsRemotingException() )
                            this.logger.Warn( String.Format( "Failed to download stream {0}", failedStream != null ? failedStream.Stream.Name : "<unknown>" ), ex );
                        else
                        {
                            // A non-remoting failure leaves the stream in Error and ends this
                            // request; a later request's scan finds that entry in allStreams and
                            // retries it.
                            lock ( syncObj)
                            {
                                this.currentDownloader = null;
                                controller.CompletionSource.SetException( ex );
                            }

                            return;
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // Catches errors from the initial sync data fetch or the cancellation check before
                // the loop. If no request is pending or its task is already complete, the error
                // goes to ExceptionManager.
                DownloadController pending;
                lock ( syncObj )
                {
                    pending = this.currentDownloader;
                    this.currentDownloader = null;
                }

                if ( pending == null || !pending.CompletionSource.TrySetException( ex ) )
                    ExceptionManager.UnexpectedException( ex );
            }
        }

        /// <summary>
        /// Returns a finished stream's temp stream rewound to the start, or null. The same instance
        /// is returned on every call, so each call resets the position left by an earlier reader.
        /// </summary>
        private Stream GetPopulatedStream( Guid streamId )
        {
            lock ( syncObj )
            {
                DownloadStream downloadStream;
                this.allStreams.TryGetValue( streamId, out downloadStream );
                if ( downloadStream != null && downloadStream.State == DownloadState.Finished && downloadStream.TempStream != null )
                {
                    downloadStream.TempStream.Seek( 0, SeekOrigin.Begin );
                    return downloadStream.TempStream;
                }

                return null;
            }
        }

        /// <summary>
        /// NotStarted moves to Started when a download begins, then to Finished; a cancelled or
        /// remoting failure goes back to NotStarted, and any other failure to Error.
        /// </summary>
        enum DownloadState
        {
            NotStarted = 0,
            Started = 1,
            Finished = 2,
            Error = 3
        }

        /// <summary>
        /// Download state for one stream, kept in allStreams across requests. TempStream holds the
        /// bytes received so far, and TransferedSize counts them and is the offset a download
        /// resumes from.
        /// </summary>
        private class DownloadStream
        {
            internal readonly SessionStreamInfo Stream;
            internal DownloadState State;
            internal Stream TempStream;
            internal long TransferedSize;

            internal DownloadStream( SessionStreamInfo info)
            {
                this.Stream = info;
            }
        }

        /// <summary>
        /// Working set of one DownloadStreamsAsync call. MissingStreams is recomputed on each scan;
        /// PopulatedStreams holds the stream infos exposed in the result; AllDownloadStreams holds
        /// the entries to download and count for progress; IncludeSnapshots gathers the snapshot
        /// flags put in the result.
        /// </summary>
        private sealed class DownloadController
        {
            internal readonly DownloadRequest Request;
            internal bool MissingStreams;

            private readonly MovingAverageCalculator averageCalc;

            internal readonly OpInfoToken OpInfo;
            internal readonly TaskCompletionSource<DataSessionData> CompletionSource = new TaskCompletionSource<DataSessionData>();

            internal Dictionary<Guid, SessionStreamInfo> PopulatedStreams = new Dictionary<Guid, SessionStreamInfo>();
            internal HashSet<DownloadStream> AllDownloadStreams = new HashSet<DownloadStream>();
            internal Dictionary<int, SnapshotDownloadState> IncludeSnapshots = new Dictionary<int, SnapshotDownloadState>();

            internal DownloadController(DownloadRequest request, MovingAverageCalculator averageCalc, OpInfoToken opInfo)
            {
                this.Request = request;
                this.averageCalc = averageCalc;
                this.OpInfo = opInfo;
            }

            /// <summary>
            /// Sums sizes over every stream in the set, finished ones included, and reports bytes
            /// as progress and whole kilobytes as text. Example: streams of 2048 and 1024 bytes
            /// with 1024 transferred show "1 KB of 3 KB"; integer division truncates partial
            /// kilobytes. The speed is left out while the average is NaN.
            /// </summary>
            internal void CalculateProgress()
            {
                long totalSize = 0;
                long transferedSize = 0;
                foreach ( DownloadStream stream in this.AllDownloadStreams )
                {
                    totalSize += stream.Stream.StreamSize;
                    transferedSize += stream.TransferedSize;
                }

                double currentRate = this.averageCalc.AverageY;

                if ( !double.IsNaN( currentRate ) )
                {
                    OpInfo.SetText( String.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB, {2:N0} KB/sec)", 
                        transferedSize / 1024, totalSize / 1024, currentRate / 1024) );
                }
                else
                {
                    OpInfo.SetText( String.Format( 
                        ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB)", transferedSize / 1024, totalSize / 1024 ) );
                }

                OpInfo.SetExpectedTotalProgress( totalSize );
                OpInfo.SetProgress( transferedSize );
            }
        }
        /// <summary>
        /// Stream that tracks write progress and provides download speed.
        /// </summary>
        private sealed class ProcessStream : ProcessWriteStream
        {
            private readonly DownloadController controller;
            private readonly DownloadStream info;
            private readonly MovingAverageCalculator averageCalc;
            private readonly Stopwatch timer;

            internal ProcessStream(
                DownloadController controller, 
                DownloadStream info,
                Stream inner,
                MovingAverageCalculator averageCalc,
                Stopwatch timer )
                : base( inner )
            {
                this.controller = controller;
                this.info = info;
                this.averageCalc = averageCalc;
                this.timer = timer;
            }

            public override void Write( byte[] buffer, int offset, int count )
            {
                base.Write( buffer, offset, count );
                averageCalc.AddDelta( timer.Elapsed.TotalSeconds, count );
                info.TransferedSize += count;
                controller.CalculateProgress();
            }

            public override IAsyncResult BeginWrite( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
            {
                // Bytes are counted when the asynchronous write starts, not when it completes.
                IAsyncResult result = base.BeginWrite( buffer, offset, count, callback, state );
                averageCalc.AddDelta( timer.Elapsed.TotalSeconds, count );
                info.TransferedSize += count;
                controller.CalculateProgress();
                return result;
            }

            public override void WriteByte( byte value )
            {
                // Single-byte writes are refused, so every write passes through the counting
                // overloads.
                throw new NotSupportedException();
            }

            public override long Seek( long offset, SeekOrigin origin )
            {
                // Doesn't seek back in progress, but is a safe call.
                return base.Seek( offset, origin );
            }
        }

        /// <summary>
        /// Called under syncObj. Collects the streams the request needs: delta streams of snapshots
        /// up to the highest requested number, full streams of each requested snapshot, all
        /// incremental streams, and the session's full streams. MissingStreams and PopulatedStreams
        /// are rebuilt on each call, while AllDownloadStreams and IncludeSnapshots keep entries
        /// from earlier scans of the same request.
        /// </summary>
        private void PopulateDownloadSet( DownloadController request)
        {
            // Determines new download request set not yet downloaded or currently being downloaded.

            var updatedRequest = request.Request;
            var sessionData = sessionSyncData;
            if ( sessionData != null)
            {
                // Dictionary.Add throws ArgumentException if the same stream id appears twice
                // across the lists gathered below.
                Dictionary<Guid, SessionStreamInfo> newRequest = new Dictionary<Guid, SessionStreamInfo>();

                request.MissingStreams = false;
                request.PopulatedStreams.Clear();

                SessionSyncStreamsInfo syncStreams = sessionData.StreamsInfo;
                // Snapshots

                if ((updatedRequest != null) && (updatedRequest.IncludeSnapshots != null) && (updatedRequest.IncludeSnapshots.Count > 0) )
                {
                    // The whole snapshot block is skipped unless the highest requested snapshot
                    // number is greater than zero.
                    int maxSnapshots = updatedRequest.IncludeSnapshots.Max();

                    var snapshotStreams = syncStreams?.SnapshotStreams ?? ArrayUtilities< SnapshotStreamsInfo>.Empty;

                    if ( maxSnapshots > 0)
                    {
                        // Example: requested snapshots {2, 5} with snapshot streams up to number 3
                        // marks streams missing and lowers the limit to 3, so delta streams of
                        // snapshots 1 to 3 lacking HasDelta are collected.
                        int availableSnapshots = snapshotStreams.Count > 0 ? snapshotStreams.Max( s => s.SnapshotNo) : 0;
                        if ( availableSnapshots < maxSnapshots)
                        {
                            request.MissingStreams = true;
                            maxSnapshots = availableSnapshots;
                        }

                        foreach ( var snapshot in snapshotStreams )
                        {
                            // Delta streams are taken for every snapshot up to the limit, not only
                            // the requested ones.
                            if ( (this.GetSnapshotDownloadState( snapshot.SnapshotNo) & SnapshotDownloadState.HasDelta) == 0)
                            {
                                if ( snapshot.SnapshotNo <= maxSnapshots )
                                {
                                    foreach ( var item in snapshot.DeltaStreams )
                                    {
                                        newRequest.Add( item.Id, item );
                                    }
                                    request.IncludeSnapshots[snapshot.SnapshotNo] = SnapshotDownloadState.HasDelta;
                                }
                            }
                        }

                        foreach ( var snapshotNo in updatedRequest.IncludeSnapshots )
                        {
                            // The empty snapshot's number is skipped; other requested numbers get
                            // full streams unless already flagged HasFull.
                            if (snapshotNo != SnapshotHeader.Empty.SnapShotNumber)
                            {
                                if ((this.GetSnapshotDownloadState( snapshotNo) & SnapshotDownloadState.HasFull) == 0)
                                {
                                    bool found = false;
                                    foreach ( var snapshot in snapshotStreams )
                                    {
                                        if ( snapshot.SnapshotNo == snapshotNo )
                                        {
                                            found = true;

                                            foreach ( var item in snapshot.FullStreams )
                                            {
                                                newRequest.Add( item.Id, item );
                                            }
                                        }
                                    }

                                    SnapshotDownloadState state;
                                    request.IncludeSnapshots.TryGetValue( snapshotNo, out state );
                                    // HasFull is recorded for the request even when no streams
                                    // were found; the missing flag makes the loop wait and rescan.
                                    request.IncludeSnapshots[snapshotNo] = state | SnapshotDownloadState.HasFull;

                                    if ( !found )
                                    {
                                        this.logger.Info("No streams found for snapshot " + snapshotNo);
                                        request.MissingStreams = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Incremental streams are always included when present.
                if ( syncStreams?.IncrementalStreams != null )
                {
                    // Sync streams
                    foreach ( var syncStream in syncStreams.IncrementalStreams )
                    {
                        foreach ( var item in syncStream.IncrementalStreams )
                        {
                            newRequest.Add( item.Id, item );
                        }
                    }
                }

                // Session full streams are only added once no snapshot stream is missing.
                if ( !request.MissingStreams && syncStreams?.FullStreams != null)
                {
                    foreach ( var item in syncStreams.FullStreams )
                    {
                        // Without a request, real-time streams are left out.
                        if ( ( updatedRequest != null && updatedRequest.IncludeRealTime ) || !item.IsRealTime )
                            newRequest.Add( item.Id, item );
                    }
                }

                // Available streams get a lasting entry in allStreams. Unfinished ones join both
                // the result and the download set; finished ones whose temp stream is still held
                // join the result only; unavailable ones mark the request as missing streams.
                foreach ( var item in newRequest.Values )
                {
                    if ( item.IsAvailable)
                    {
                        DownloadStream downloadStream;
                        if ( !this.allStreams.TryGetValue( item.Id, out downloadStream ) )
                        {
                            this.logger.Info( "New ActiveDownload stream: " + item );
                            downloadStream = new DownloadStream( item );
                            this.allStreams.Add( item.Id, downloadStream );
                        }

                        if ( downloadStream.State != DownloadState.Finished )
                        {
                            SessionStreamInfo dupInfo;
                            request.PopulatedStreams.TryGetValue( item.Id, out dupInfo);
                            // Compared by reference, so a new info object for the same id replaces
                            // the old one, and an Equals override on the info type is bypassed.
                            if ( (object)dupInfo != (object)item )
                            {
                                this.logger.Info( "Add pending download stream to active downloader: " + item );
                                // Adds if not found, otherwise replace by the new item
                                request.PopulatedStreams[item.Id] = item;

                                // Adding an entry already in the hash set does nothing, since the
                                // same DownloadStream object is used for each id.
                                request.AllDownloadStreams.Add( downloadStream );
                            }
                        }
                        else if ( downloadStream.TempStream != null )
                        {
                            SessionStreamInfo dupInfo;
                            request.PopulatedStreams.TryGetValue( item.Id, out dupInfo);
                            if ( (object)dupInfo != (object)item )
                            {
                                this.logger.Info( "Add already downloaded stream to active downloader: " + item );
                                // Uses the info stored when the stream was first downloaded, not
                                // the newer info from this scan.
                                request.PopulatedStreams[downloadStream.Stream.Id] = downloadStream.Stream;
                            }
                        }
                    }
                    else
                    {
                        logger.Warn( "Missing stream (not yet uploaded by remote session): " + item );
                        request.MissingStreams = true;
                    }
                }
            }
        }

        /// <summary>
        /// Connects the download service if needed, writes the stream into its temp stream through
        /// a ProcessStream and marks it Finished. On failure the temp stream is closed and dropped
        /// and TransferedSize reset to 0, so a retry starts from the beginning.
        /// </summary>
        private async Task DownloadStreamAsync( DownloadStream stream, OpInfoToken opInfo )
        {
            opInfo.CheckCancelled();
            DownloadServiceClient downloader = this.connector.DownloadService;
            if ( downloader == null )
            {
                opInfo.SetText( "Connecting to download service" );
                downloader = await this.connector.ConnectDownloadServiceAsync( opInfo.CancellationToken );
                opInfo.SetText("Downloading session data");
                // Rate statistics are reset after connecting so the connection time is not counted
                // as download time.
                this.calcTimer.Reset();
                this.calc.Reset();
                this.calc.AddDelta( 0, 0 );
            }

            if ( downloader == null )
                throw new InvalidOperationException( "Not connected." );

            // Continue a partially downloaded stream.
            Stream tempStream = stream.TempStream;
            // An existing temp stream is continued at the byte count already received, matching
            // the offset passed to the service below.
            if ( tempStream != null )
                tempStream.Seek( stream.TransferedSize, SeekOrigin.Begin );
            else
            {
                tempStream = TempStreamUtilities.CreateTempStream();
                stream.TempStream = tempStream;
            }

            try
            {
                // Progress is reported to the active request's controller.
                var processStream = new ProcessStream( currentDownloader, stream, tempStream, this.calc, this.calcTimer );
                stream.State = DownloadState.Started;
                this.calcTimer.Start();
                await downloader.DownloadStreamAsync( stream.Stream.Id, processStream, stream.TransferedSize, opInfo).ConfigureAwait(false);
                this.calcTimer.Stop();
                lock ( syncObj )
                {
                    this.logger.Info( "Stream downloaded: " + stream.Stream );
                    stream.State = DownloadState.Finished;
                }
            }
            catch ( Exception ex )
            {
                if ( tempStream != null )
                    tempStream.Close();
                lock ( syncObj )
                {
                    stream.TransferedSize = 0;
                    stream.TempStream = null;
                    if ( ex is OperationCanceledException )
                    {
                        logger.Warn( String.Format( "Download stream cancelled '{0}'.", stream.Stream ), ex );
                        stream.State = DownloadState.NotStarted;
                    }
                    else if ( ex.IsRemotingException() )
                    {
                        logger.Warn( String.Format( "Communication error when downloading session stream '{0}'.", stream.Stream ), ex );
                        stream.State = DownloadState.NotStarted;
                    }
                    else
                    {
                        stream.State = DownloadState.Error;
                        logger.Error( String.Format( "Failed to download session stream '{0}'.", stream.Stream ), ex );
                        // Throwing here leaves the catch block, so the rethrow below is not
                        // reached for this case.
                        throw new ProfilerException( String.Format( "Failed to download session stream '{0}'.", stream.Stream.Name ) );
                    }
                }
                // The original exception is rethrown so KickOffDownloader can tell cancellations
                // and remoting errors apart.
                throw;
            }
            finally
            {
                calcTimer.Stop();
            }
        }

        private Task WaitForDataAsync( OpInfoToken opInfo )
        {
            lock ( syncObj )
            {
                // A change since the last scan ends the wait at once, so a wake-up that came
                // before this source was added is not lost.
                if ( changedSinceScan )
                    return Task.FromResult<object>( null );

                // The sync complete source is needed to wait for more data. It's cleared in the AwakeWaiters method.
                TaskCompletionSource<object> syncCompleteSource = new TaskCompletionSource<object>();
                this.synCompletionSources.Add( syncCompleteSource );
                // Cancellation removes this source under the lock and then cancels its task, so
                // AwakeWaiters does not complete it afterwards.
                opInfo.RegisterCancellationCallback( () =>
                    {
                        lock ( syncObj )
                        {
                            this.synCompletionSources.Remove( syncCompleteSource );
                        }

                        syncCompleteSource.TrySetCanceled();
                    } );

                return syncCompleteSource.Task;
            }
        }

        /// <summary>
        /// Callers hold syncObj; an unknown snapshot number reads as None.
        /// </summary>
        private SnapshotDownloadState GetSnapshotDownloadState( int snapshotNo)
        {
            SnapshotDownloadState state;
            if ( !this.snapshotDownloadStates.TryGetValue( snapshotNo, out state ) )
            {
                state = SnapshotDownloadState.None;
            }

            return state;
        }

        /// <summary>
        /// Only unsubscribes and disconnects; temp streams in allStreams and any running download
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            this.connector.Connected -= connector_Connected;
            this.connector.Disconnect();
        }

        /// <summary>
        /// Uses the empty token, so this refresh cannot be cancelled.
        /// </summary>
        private Task RefreshSessionSyncDataAsync()
        {
            return this.UpdateSessionSyncDataAsync( OpInfoToken.Empty );
        }

        /// <summary>
        /// Read-only view over one request's stream infos. Each info's downloaded temp stream holds
        /// a zip archive, and data is read from the entry named like the requested stream; every
        /// write or delete operation throws NotSupportedException.
        /// </summary>
        private class DataStreamsData : DataStreams
        {
            SessionSyncDownloader downloader;
            ICollection<SessionStreamInfo> streamsInfo;
            internal DataStreamsData( SessionSyncDownloader downloader, ICollection<SessionStreamInfo> streamsInfo )
            {
                this.downloader = downloader;
                this.streamsInfo = streamsInfo;
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override long? GetStreamSize( string name )
            {
                // Sums the sizes of all infos with this name and returns 0, not null, when there
                // are none; example: two "x" infos of 100 and 50 bytes give 150.
                return streamsInfo.Sum( s => s.Name == name ? s.StreamSize : 0);
            }

            public override int GetStreamCount( string name )
            {
                return streamsInfo.Count( s => s.Name == name );
            }

            /// <summary>
            /// Picks the index-th info with this name ordered by SyncChangeCount, reads its temp
            /// stream as a zip and opens a reader on the entry with the same name; null when there
            /// is no such info or its stream is not downloaded.
            /// </summary>
            public override Stream GetStream( string name, int index )
            {
                SessionStreamInfo info = GetStreamInfo( name, index );
                if ( info != null )
                {
                    Stream dataStream = downloader.GetPopulatedStream( info.Id );
                    if ( dataStream != null )
                        return ZipFile.ReadRaw( dataStream )[name].OpenReader();
                }

                return null;
            }

            /// <summary>
            /// Extracts the single entry with this name into a new temp file opened with
            /// DeleteOnClose, rewound to the start; the caller owns the returned stream and closing
            /// it deletes the file.
            /// </summary>
            public override Stream OpenSourceStream( string name )
            {
                SessionStreamInfo info = GetStreamInfo( name );
                if ( info != null )
                {
                    Stream dataStream = downloader.GetPopulatedStream( info.Id );
                    if ( dataStream != null )
                    {
                        ZipEntry entry = ZipFile.ReadRaw(dataStream)[name];
                        if ( entry != null)
                        {
                            Stream result = new FileStream(
                                Path.GetTempPath() + Path.GetRandomFileName(),
                                FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose );
                            try
                            {
                                entry.Extract( result );
                                result.Seek( 0, SeekOrigin.Begin );
                            }
                            catch
                            {
                                // The temp file is disposed if extraction fails, which also
                                // deletes it.
                                result.Dispose();
                                throw;
                            }
                            return result;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Without an index, SingleOrDefault throws InvalidOperationException if several infos
            /// share the name. With an index, infos are ordered by SyncChangeCount; example: counts
            /// 4, 1 and 9 put count 1 at index 0, and an index past the end gives null.
            /// </summary>
            private SessionStreamInfo GetStreamInfo( string name, int index = -1 )
            {
                if(index < 0)
                    return streamsInfo.Where( s => s.Name == name ).SingleOrDefault();
                else
                    return streamsInfo.Where( s => s.Name == name ).OrderBy( s => s.SyncChangeCount ).ElementAtOrDefault( index );
            }

            public override Stream CreateTempStream( string name )
            {
                throw new NotSupportedException();
            }

            public override void AddStream( string name, WriteStreamDataDelegate writeData )
            {
                throw new NotSupportedException();
            }

            public override void AddStream( string name, WriteStreamDataOptionsDelegate writeData, WriteStreamDataOptions options )
            {
                throw new NotSupportedException();
            }

            public override void AddStream( string name, WriteStreamDataOptionsDelegate writeData )
            {
                throw new NotSupportedException();
            }

            public override void AddStream( string name, Stream data )
            {
                throw new NotSupportedException();
            }

            public override void UpdateStream( string name, UpdateStreamDataDelegate updateData )
            {
                throw new NotSupportedException();
            }

            public override void ReplaceStream( string name, Stream data )
            {
                throw new NotSupportedException();
            }

            public override void DeleteAll()
            {
                throw new NotSupportedException();
            }

            public override void Delete( string name )
            {
                throw new NotSupportedException();
            }

            public override void DeleteAllExcept( string name )
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Checks names only; a stream whose data was never downloaded still counts as
            /// existing.
            /// </summary>
            public override bool Exists( string name )
            {
                foreach ( var streamInfo in this.streamsInfo )
                {
                    if ( streamInfo.Name == name )
                        return true;
                }

                return false;
            }

            public override void CopyStream( DataStreams target, string name, string targetName )
            {
                throw new NotSupportedException();
            }
        }
    }
}
