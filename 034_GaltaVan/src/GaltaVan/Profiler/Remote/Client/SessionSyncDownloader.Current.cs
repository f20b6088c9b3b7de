/*
 * Downloads the stream files of one remote profiling session and tracks what has been downloaded
 * and applied. Session sync data is fetched from the remote session service and merged into
 * syncData. Each update, reconnection or stream-available notice wakes the tasks waiting for new
 * data. DownloadSyncStreamsAsync(options, token) allows one OngoingDownload at a time and returns
 * its task. A background loop then repeatedly plans which streams the options need, downloads
 * pending ones into temp files one by one, waits while streams are missing, and finally completes
 * the task with a VersionedAppliedSyncData that carries a SessionStreamProvider.
 * SyncDataAndStreamsApplied later records snapshot states and disposes the temp files; syncRoot
 * guards the shared dictionaries, syncData, the waiter list and the change flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;
using GaltaVan.Util;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Maintains the state of a sync streams downloader.
    /// </summary>
    internal class SessionSyncDownloader : IDisposable
    {
        #region Fields

        private readonly ILogger log;

        /// <summary>
        /// The only download in progress, or null; it is cleared when the loop completes, is
        /// cancelled or fails with a non-remoting error.
        /// </summary>
        private OngoingDownload activeDownload;

        private SessionId sessionId;

        private RemoteAgentConnector remoteClient;

        /// <summary>
        /// The latest merged sync data, replaced under syncRoot by UpdateSessionSyncData.
        /// </summary>
        private SessionSyncData syncData;
        /// <summary>
        /// Holds one StreamDownload per stream Id, kept across downloads, so a stream whose temp
        /// file is still held is reused rather than fetched again.
        /// </summary>
        private Dictionary<Guid, StreamDownload> sessionStreamInfos = new Dictionary<Guid, StreamDownload>();

        /// <summary>
        /// Applied parts per snapshot number, combined as flags with |; numbers that are not
        /// present read as None.
        /// </summary>
        private Dictionary<int, SnapshotDownloadState> snapshotDownloadStates = new Dictionary<int, SnapshotDownloadState>();

        /// <summary>
        /// Tasks waiting for a change; they are completed and cleared together, so each waiter is
        /// woken at most once.
        /// </summary>
        private List<TaskCompletionSource<object>> availableWaiters = new List<TaskCompletionSource<object>>();

        private object syncRoot = new object();
        /// <summary>
        /// Set on every data or availability change and cleared by the loop before each scan. A
        /// wait that starts after a change therefore returns at once instead of missing that
        /// change.
        /// </summary>
        private bool streamsChangedSinceScan;

        /// <summary>
        /// Feeds the speed figure in the progress text. Each reset is followed by AddDelta(0, 0),
        /// so the series starts at zero seconds and zero bytes.
        /// </summary>
        private MovingAverageCalculator movingAverage = new MovingAverageCalculator(10d);
        /// <summary>
        /// Runs only while a stream is being received, so time spent waiting between streams is not
        /// counted in the speed samples.
        /// </summary>
        private System.Diagnostics.Stopwatch downloadStopwatch = new System.Diagnostics.Stopwatch();

        #endregion

        #region Constructors

        /// <summary>
        /// The logger name includes the session id, which keeps log lines of concurrent sessions
        /// apart.
        /// </summary>
        internal SessionSyncDownloader(SessionId sessionId, RemoteAgentConnector remoteClient)
        {
            this.log = LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.SessionSyncDownloader." + sessionId);
            
            this.sessionId = sessionId;
            this.remoteClient = remoteClient;
            this.remoteClient.Connect();
            this.remoteClient.Connected += this.remoteClient_Connected;
            this.movingAverage.AddDelta(0, 0);
        }

        #endregion

        private static readonly OpId downloadOpId = new OpId();

        /// <summary>
        /// A reconnection wakes any waiting loop so that it rescans and retries.
        /// </summary>
        private void remoteClient_Connected(object sender, EventArgs e)
        {
            this.UpdateAvailableStreamsWaiters();
        }

        #region Public methods

        /// <summary>
        /// Updates the session sync data.
        /// </summary>
        /// <param name="opToken">Token to signal that the operation should be cancelled.</param>
        /// <returns>A Task indicating the status of the operation.</returns>
        internal async Task UpdateSessionSyncDataAsync(OpInfoToken opToken)
        {
            var service = this.remoteClient.SessionService;
            if (service != null)
            {
                try
                {
                    this.log.Info("UpdateSessionSyncDataAsync: GetSessionSyncData");
                    // Sends the SyncChangeCount already held, or 0 when nothing is held yet, and
                    // merges the reply through UpdateSessionSyncData.
                    var syncData = await Task.Factory.FromAsync<SessionId, int, SessionSyncData>(
                    service.BeginGetSessionSyncData, service.EndGetSessionSyncData, 
                    this.sessionId, this.syncData != null ? this.syncData.SyncChangeCount : 0, null);
                    // Any failure, including the cancellation thrown here, is logged by the catch
                    // below and swallowed, so callers find syncData unchanged and must check
                    // cancellation themselves.
                    opToken.CheckCancelled();
                    this.log.Info("UpdateSessionSyncDataAsync: SessionSyncData retrieved, updating.");
                    this.UpdateSessionSyncData(syncData);                            
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to retrieve session sync data", ex);
                }
            }
        }

        /// <summary>
        /// Fetches only when nothing is held, when the caller asks for a newer SyncChangeCount, or
        /// when the caller asks for streams info newer than what is held. For example, with held
        /// counts 5 and 3, a request of (5, 4) fetches because 4 is greater than 3. It then returns
        /// whatever is held afterwards, which may still be older than requested if the fetch
        /// failed.
        /// </summary>
        internal async Task<SessionSyncData> GetSessionSyncDataAsync(int syncChangeCount, int streamsSyncChangeCount)
        {
            this.log.Info(string.Format("GetSessionSyncDataAsync({0},{1})", syncChangeCount, streamsSyncChangeCount));
            
            bool needUpdate;
            lock (this.syncRoot)
            {
                needUpdate = this.syncData == null ||
                            syncChangeCount > this.syncData.SyncChangeCount ||
                            this.syncData.StreamsInfo == null ||
                            streamsSyncChangeCount > this.syncData.StreamsInfo.SyncChangeCount;
            }

            if (needUpdate)
            {
                this.log.Info("  GetSessionSyncDataAsync need update.");
                // Runs the token-less overload on the thread pool and awaits it without returning
                // to the caller's context.
                await Task.Run(new Func<Task>(this.UpdateSessionSyncDataAsync)).ConfigureAwait(false);
            }

            // Reads syncData again under the lock after the fetch, so the merged instance is
            // returned.
            lock (this.syncRoot)
            {
                // Make sure not to return the old syncData value
                return this.syncData;
            }
        }

        /// <summary>
        /// The first data is stored as it is; later data is merged into the existing instance.
        /// Waiters are woken only after the lock has been released.
        /// </summary>
        internal void UpdateSessionSyncData(SessionSyncData syncData)
        {
            lock (this.syncRoot)
            {
                if (this.syncData != null)
                {
                    this.syncData = this.syncData.Merge(syncData, this.log);
                }
                else
                {
                    this.syncData = syncData;
                }
            }

            this.UpdateAvailableStreamsWaiters();
        }

        /// <summary>
        /// Called once a completed download has been applied, to record snapshot progress and
        /// release the temp files it used.
        /// </summary>
        internal void SyncDataAndStreamsApplied(VersionedAppliedSyncData appliedSyncData)
        {
            this.log.Info("SyncDataAndStreamsApplied");

            Check.ArgumentNotNull(appliedSyncData, "fullSyncData");
            SessionSyncData syncData = appliedSyncData.SyncData;

            lock (this.syncRoot)
            {
                if (appliedSyncData.SnapshotStates != null)
                {
                    foreach (KeyValuePair<int, SnapshotDownloadState> item in appliedSyncData.SnapshotStates)
                    {
                        SnapshotDownloadState currentState = this.GetSnapshotDownloadState(item.Key);
                        // Combines with the flags already recorded so that none are lost. For
                        // example, a current Deltas combined with an applied Current gives both.
                        SnapshotDownloadState newState = item.Value | currentState;
                        this.log.Info("New snapshot download state: " + item.Key + "=" + newState);

                        this.snapshotDownloadStates[item.Key] = newState;
                    }
                }

                // A download also completes on sync data that has no streams info yet; such data
                // has no streams to release.
                IEnumerable<SessionStreamInfo> appliedStreams = syncData.StreamsInfo != null ? syncData.StreamsInfo.AllStreams : Enumerable.Empty<SessionStreamInfo>();
                foreach (SessionStreamInfo streamInfo in appliedStreams)
                {
                    StreamDownload download;
                    this.sessionStreamInfos.TryGetValue(streamInfo.Id, out download);
                    // Streams that were never scheduled here have no entry and are skipped.
                    if (download != null)
                    {
                        // Marks every applied stream Downloaded, so ScheduleStreamsDownloads never
                        // schedules it again.
                        if (download.State != StreamDownload.DownloadState.Downloaded)
                        {
                            this.log.Warn("  Applied stream not downloaded (?): " + streamInfo);
                            download.State = StreamDownload.DownloadState.Downloaded;
                        }

                        // Once its temp file is disposed, GetDownloadedStream returns null for
                        // this Id, and providers built earlier can no longer read the stream.
                        if (download.Stream != null)
                        {
                            this.log.Info("  Stream downloaded and applied (disposing): " + streamInfo);
                            download.Stream.Dispose();
                            download.Stream = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the stream with this Id as available in the current sync data. A stream that is
        /// already available, or an Id that is not found, changes nothing and wakes no one.
        /// </summary>
        internal void UpdateStreamAvailable(Guid streamId)
        {
            TaskCompletionSource<object>[] availableWaitersCopy = null;

            lock (this.syncRoot)
            {
                if (this.syncData != null)
                {
                    foreach (SessionStreamInfo streamInfo in this.syncData.StreamsInfo.AllStreams)
                    {
                        if (streamInfo.Id == streamId)
                        {
                            if (streamInfo.IsAvailable)
                            {
                                break;
                            }
                            streamInfo.IsAvailable = true;
                            this.streamsChangedSinceScan = true;
                            this.log.Info("Stream available: " + streamInfo);

                            // Waiters are taken and cleared under the lock but completed outside
                            // it, so their continuations do not run while syncRoot is held.
                            availableWaitersCopy = this.availableWaiters.ToArray();
                            this.availableWaiters.Clear();                            
                            break;
                        }
                    }
                }
            }

            if (availableWaitersCopy != null && availableWaitersCopy.Length > 0)
            {
                this.log.Info("Awaking stream waiters");                
                foreach (var waiter in availableWaitersCopy)
                {
                    waiter.TrySetResult(null);
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Throws if a download is already active. Otherwise it resets timing, registers a new
        /// OngoingDownload, starts the background loop and returns the task that the loop
        /// completes.
        /// </summary>
        internal Task<VersionedAppliedSyncData> DownloadSyncStreamsAsync(QuerySessionOptions options, OpInfoToken opToken)
        {
            lock (syncRoot)
            {
                if (this.activeDownload != null)
                {
                    throw new InvalidOperationException("Already downloading sync streams.");
                }

                this.downloadStopwatch.Reset();                
                this.movingAverage.Reset();
                this.movingAverage.AddDelta(0, 0);
 
                OngoingDownload downloads = new OngoingDownload(options, this.movingAverage, opToken);
                this.activeDownload = downloads;

                // This starts the async void overload without awaiting it. It runs synchronously
                // up to its first await while this thread still holds syncRoot, which Monitor
                // allows because the lock is re-entrant.
                this.DownloadSyncStreamsAsync(opToken);

                return downloads.Tcs.Task;
            }
        }

        /// <summary>
        /// Downloads all session stream files.
        /// </summary>
        /// <param name="opToken">The operation token that could be used to retrieve progress information or support cancellation.</param>
        private async void DownloadSyncStreamsAsync(OpInfoToken opToken)
        {
            try
            {
                // Make sure the sync data is updated in case we just connected to the remote agent and we don't have sync data yet...          
                while (this.syncData == null)
                {
                    lock (this.syncRoot)
                    {
                        // The flag is cleared before the fetch, so an update that arrives during
                        // the fetch makes the following wait return at once.
                        this.streamsChangedSinceScan = false;
                    }
                    await this.UpdateSessionSyncDataAsync(opToken);
                    opToken.CheckCancelled();
                    if (this.syncData == null)
                    {
                        opToken.SetText("Waiting for session data.");
                        await this.WaitForAvailableSyncDataAsync(opToken);
                    }
                }
 
                this.downloadStopwatch.Reset();

                // Each pass rescans and then either downloads one pending stream, waits for a
                // change, or completes the download.
                while (true)
                {
                    OngoingDownload currentDownload = this.activeDownload;
                    StreamDownload download = null;
                    try
                    {
                        lock (this.syncRoot)
                        {
                            this.streamsChangedSinceScan = false;
                            // Rescanning on every pass picks up streams that have become available
                            // and sync data that has been merged since the last pass.
                            this.ScheduleStreamsDownloads(currentDownload);
                        }

                        // PendingStreams is a HashSet, so which pending stream comes first is not
                        // defined. Streams that are Downloaded, Ongoing or Failed are skipped.
                        download = currentDownload.PendingStreams.FirstOrDefault(pending => pending.State == StreamDownload.DownloadState.Pending);
                        if (download != null)
                        {
                            await this.DownloadStreamAsync(download, this.activeDownload.OpToken);
                        }
                        else
                        {
                            // With nothing pending, a missing snapshot or stream, or a Failed
                            // stream, makes the loop wait for a change and rescan; otherwise the
                            // download is complete.
                            bool hasFailedStreams = this.activeDownload.PendingStreams.Any(d => d.State == StreamDownload.DownloadState.Failed);

                            if (this.activeDownload.AbortDownload || hasFailedStreams)
                            {
                                if (hasFailedStreams)
                                {
                                    this.log.Warn("Waiting for failed stream retry (not yet implemented!).");
                                }
                                if (this.activeDownload.AbortDownload)
                                {
                                    this.log.Warn("Waiting for missing stream.");
                                }

                                opToken.SetText("Waiting for session data.");
                                await this.WaitForAvailableSyncDataAsync(opToken);
                            }
                            else
                            {
                                lock (this.syncRoot)
                                {
                                    this.activeDownload = null;
                                    // The provider sees StreamsInfo, which holds both the streams
                                    // fetched in this run and the ones fetched earlier whose temp
                                    // files are still held.
                                    SessionStreamProvider streamProvider = new SessionStreamProvider(this, currentDownload.StreamsInfo.Values);
                                    // The result carries the current syncData and the snapshot
                                    // states planned by the final scan, which
                                    // SyncDataAndStreamsApplied later merges in.
                                    currentDownload.Tcs.SetResult(new VersionedAppliedSyncData(this.syncData, streamProvider, currentDownload.SnapshotStates));
                                }

                                return;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation during a pass clears the active download and cancels its
                        // task.
                        lock (this.syncRoot)
                        {
                            this.activeDownload = null;
                            currentDownload.Tcs.TrySetCanceled();                                
                        }

                        return;
                    }
                    catch (Exception ex)
                    {
                        // On a remoting error, DownloadStreamAsync has already reset the stream to
                        // Pending, so the loop continues and the next pass retries it. Any other
                        // error fails the task and ends the loop.
                        if (ExceptionManager.IsRemotingException(ex))
                        {
                            this.log.Warn(string.Format("Failed to download stream {0}", (download != null ? download.Info.Name : "<unknown>")), ex);
                        }
                        else
                        {
                            this.activeDownload = null;
                            currentDownload.Tcs.SetException(ex);
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Covers a cancellation raised while the loop was still waiting for the first sync
                // data.
                lock (this.syncRoot)
                {
                    OngoingDownload cancelledDownload = this.activeDownload;
                    this.activeDownload = null;
                    if (cancelledDownload != null)
                        cancelledDownload.Tcs.TrySetCanceled();
                }
            }
            catch (Exception ex)
            {
                // Any other escaping exception is reported through ExceptionManager, because an
                // async void method has no task to carry it.
                ExceptionManager.UnexpectedException(ex);
            }
        }

        /// <summary>
        /// Returns the temp file only while the stream is Downloaded and still held. Every caller
        /// gets the same instance, rewound to 0, so they share one position.
        /// </summary>
        internal Stream GetDownloadedStream(Guid streamId)
        {
            lock (this.syncRoot)
            {
                StreamDownload download;
                this.sessionStreamInfos.TryGetValue(streamId, out download);
                if (download != null && download.State == StreamDownload.DownloadState.Downloaded && download.Stream != null)
                {
                    download.Stream.Seek(0, SeekOrigin.Begin);
                    return download.Stream;
                }

                return null;
            }
        }

        /// <summary>
        /// Fetches one stream from DataStreamService. It resumes at download.Position when a temp
        /// stream is already held, and otherwise starts from the beginning in a new temp file.
        /// </summary>
        private async Task DownloadStreamAsync(StreamDownload download, OpInfoToken opToken)
        {
            opToken.CheckCancelled();

            var service = this.remoteClient.DataStreamService;
            if (service == null)
            {
                opToken.SetText("Connecting to download service");
                // Connecting can take time, so timing and speed are reset afterwards, which keeps
                // the connection delay out of the estimate.
                service = await this.remoteClient.GetServiceClientAsync(opToken.CancellationToken);

                opToken.SetText("Downloading session data");
                // Reset ETA when starting new operation...
                this.downloadStopwatch.Reset();
                this.movingAverage.Reset();
                this.movingAverage.AddDelta(0, 0);
            }

            if (service == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            Stream fileStream = download.Stream;
            if (fileStream != null)
            {
                fileStream.Seek(download.Position, SeekOrigin.Begin);
            }
            else
            {
                fileStream = ProfilerUtils.CreateTempFile();
                download.Stream = fileStream;
            }

            try
            {
                // The writer appends received bytes to fileStream, advances download.Position and
                // updates the progress text.
                SessionDataStreamWriter writer = new SessionDataStreamWriter(this.activeDownload, download, fileStream, movingAverage, downloadStopwatch);
                download.State = StreamDownload.DownloadState.Ongoing;

                this.downloadStopwatch.Start();
                // Passing download.Position as the offset lets the service resume a partial
                // stream.
                await service.DownloadStream(download.Info.Id, writer, download.Position, opToken).ConfigureAwait(false);
                this.downloadStopwatch.Stop();
                lock (this.syncRoot)
                {
                    this.log.Info("Stream downloaded: " + download.Info);
                    download.State = StreamDownload.DownloadState.Downloaded;
                }
            }
            catch (Exception ex)
            {
                // After any failure, the partial temp file is closed and Position is reset to 0,
                // so the next attempt starts over in a new file.
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                lock (this.syncRoot)
                {
                    download.Position = 0;
                    download.Stream = null;
                    // A cancellation or a remoting error puts the stream back to Pending and
                    // rethrows the original exception. Any other error marks it Failed and throws
                    // a ProfilerException that carries only the stream name.
                    if (ex is OperationCanceledException)
                    {
                        // A cancelled stream is Pending again, so a later download fetches it.
                        download.State = StreamDownload.DownloadState.Pending;
                    }
                    else if (ExceptionManager.IsRemotingException(ex))
                    {
                        this.log.Warn(string.Format("Communication error when downloading session stream '{0}'.", download.Info), ex);
                        download.State = StreamDownload.DownloadState.Pending;
                    }
                    else
                    {
                        download.State = StreamDownload.DownloadState.Failed;
                        this.log.Error(string.Format("Failed to download session stream '{0}'.", download.Info), ex);
                        throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", download.Info.Name));
                    }
                }

                throw;
            }
            finally
            {
                // Stopping runs on every path; stopping a stopwatch that is already stopped has no
                // effect.
                this.downloadStopwatch.Stop();
            }
        }

        /// <summary>
        /// The waiter is removed and cancelled when the operation is cancelled, so the awaiting
        /// loop throws OperationCanceledException and ends the download. A change since the last
        /// scan completes the wait at once, so a notice that came before the waiter is not lost.
        /// </summary>
        private Task WaitForAvailableSyncDataAsync(OpInfoToken opToken)
        {
            lock (this.syncRoot)
            {
                // A change since the last scan completes the wait immediately.
                if (this.streamsChangedSinceScan)
                    return Task.FromResult<object>(null);

                TaskCompletionSource<object> waiter = new TaskCompletionSource<object>();

                this.availableWaiters.Add(waiter);

                opToken.RegisterCancellationCallback(() =>
                {
                    lock (this.syncRoot)
                    {
                        this.availableWaiters.Remove(waiter);
                    }
                    waiter.TrySetCanceled();
                });

                return waiter.Task;
            }
        }

        /// <summary>
        /// Plans the stream set for the options from the current syncData, starting each call by
        /// clearing AbortDownload and SnapshotStates. The caller holds syncRoot.
        /// </summary>
        private void ScheduleStreamsDownloads(OngoingDownload download)
        {
            QuerySessionOptions opts = download.Options;
            SessionSyncData currentSyncData = this.syncData;
            if (currentSyncData != null)
            {
                // Dictionary.Add is used below, so the same stream Id appearing in two groups
                // would throw ArgumentException.
                Dictionary<Guid, SessionStreamInfo> streams = new Dictionary<Guid, SessionStreamInfo>();

                download.AbortDownload = false;
                download.SnapshotStates.Clear();

                SessionSyncStreamsInfo queryInfo = currentSyncData.StreamsInfo;
                // Determine the included snapshots                          

                if (opts != null &&
                    opts.IncludeSnapshots != null &&
                    opts.IncludeSnapshots.Count > 0)
                {

                    // Snapshot planning runs only when the options name at least one snapshot and
                    // the highest of them is above 0.
                    int maxSnapshotNo = opts.IncludeSnapshots.Max();
                    IList<SnapshotStreamsInfo> snapshots = (IList<SnapshotStreamsInfo>)queryInfo?.SnapshotStreams ?? ArrayUtilities<SnapshotStreamsInfo>.Empty;

                    if (maxSnapshotNo > 0)
                    {
                        // Check that a stream for the specified snapshot exists
                        int lastSnaphotNo = snapshots.Count > 0 ? snapshots.Max(s => s.SnapshotNo) : 0;
                        // The plan is capped at the highest known snapshot. For example, a request
                        // for {2, 5} with snapshots known up to 3 sets the abort flag and plans
                        // deltas for snapshots up to 3.
                        if (lastSnaphotNo < maxSnapshotNo)
                        {
                            download.AbortDownload = true;
                            maxSnapshotNo = lastSnaphotNo;
                        }

                        foreach (SnapshotStreamsInfo snapshotStreams in snapshots)
                        {
                            SnapshotDownloadState state = this.GetSnapshotDownloadState(snapshotStreams.SnapshotNo);
                            // Plans delta streams for every known snapshot up to the cap whose
                            // deltas are not yet applied.
                            if ((state & SnapshotDownloadState.Deltas) == 0 && snapshotStreams.SnapshotNo <= maxSnapshotNo)
                            {
                                foreach (SessionStreamInfo stream in snapshotStreams.DeltaStreams)
                                {
                                    streams.Add(stream.Id, stream);
                                }

                                download.SnapshotStates[snapshotStreams.SnapshotNo] = SnapshotDownloadState.Deltas;
                            }
                        }                        
                      
                        foreach (int includedSnapshot in opts.IncludeSnapshots)
                        {
                            // The number of SnapshotHeader.Empty is never looked up.
                            if (includedSnapshot != SnapshotHeader.Empty.SnapShotNumber)
                            {
                                SnapshotDownloadState state = this.GetSnapshotDownloadState(includedSnapshot);
                                if ((state & SnapshotDownloadState.Current) == 0)
                                {
                                    bool foundSnapshot = false;
                                    // This uses the same empty-list fallback as above. A snapshot
                                    // is only reached here
                                    // when it is requested and not yet Current.
                                    foreach (SnapshotStreamsInfo snapshotStreams in snapshots)
                                    {
                                        if (snapshotStreams.SnapshotNo == includedSnapshot)
                                        {
                                            foundSnapshot = true;
                                            foreach (SessionStreamInfo stream in snapshotStreams.FullStreams)
                                            {
                                                streams.Add(stream.Id, stream);
                                            }
                                        }
                                    }

                                    SnapshotDownloadState snapshotState;
                                    download.SnapshotStates.TryGetValue(includedSnapshot, out snapshotState);
                                    // Current is added onto any Deltas flag planned above for the
                                    // same snapshot.
                                    download.SnapshotStates[includedSnapshot] = snapshotState |
                                                                                SnapshotDownloadState.Current;
                                    // A requested snapshot that has no streams entry is still
                                    // marked Current in the plan, but the download waits for it.
                                    if (!foundSnapshot)
                                    {
                                        this.log.Info("No streams found for snapshot " + includedSnapshot);
                                        download.AbortDownload = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Incremental streams are always planned, whatever the options say.
                if (queryInfo?.IncrementalStreams != null)
                {
                    foreach (IncrementalStreamInfo incrementalStreams in queryInfo.IncrementalStreams)
                    {
                        foreach (SessionStreamInfo stream in incrementalStreams.IncrementalStreams)
                        {
                            streams.Add(stream.Id, stream);
                        }
                    }
                }


                // Full streams are added only if every requested snapshot could be planned. With
                // no options, opts is null and real-time streams are left out.
                if (
                    !download.AbortDownload &&
                    queryInfo?.FullStreams != null)
                {
                    foreach (SessionStreamInfo stream in queryInfo.FullStreams)
                    {
                        // A real-time full stream is planned only when the options explicitly
                        // include real time.
                        if ((opts != null && opts.IncludeRealTime) || !stream.IsRealTime)
                        {
                            streams.Add(stream.Id, stream);
                        }
                    }
                }

                foreach (SessionStreamInfo streamInfo in streams.Values)
                {
                    // A stream that is unavailable sets the abort flag, but the available ones are
                    // still scheduled, so downloading continues while the loop waits.
                    if (streamInfo.IsAvailable)
                    {
                        StreamDownload streamDownload;
                        // Creates the shared StreamDownload once per Id; it starts Pending, the
                        // first enum member.
                        if (!this.sessionStreamInfos.TryGetValue(streamInfo.Id, out streamDownload))
                        {
                            this.log.Info("New ActiveDownload stream: " + streamInfo);

                            streamDownload = new StreamDownload(streamInfo);
                            this.sessionStreamInfos.Add(streamInfo.Id, streamDownload);
                        }

                        if (streamDownload.State != StreamDownload.DownloadState.Downloaded)
                        {
                            // Add cached/pending download                            
                            SessionStreamInfo dummy;
                            download.StreamsInfo.TryGetValue(streamInfo.Id, out dummy);
                            // The reference check keeps a stream that is already planned in this
                            // download from being added again. A different info object with the
                            // same Id replaces the entry.
                            if (!ReferenceEquals(dummy, streamInfo))
                            {
                                this.log.Info("Add pending download stream to active downloader: " + streamInfo);
                                download.StreamsInfo[streamInfo.Id] = streamInfo;
                                download.PendingStreams.Add(streamDownload);
                            }
                        }
                        else
                        {
                            // A downloaded stream is reused only while its temp file is held; one
                            // that has already been applied and released is left out.
                            if (streamDownload.Stream != null)
                            {
                                SessionStreamInfo dummy;
                                download.StreamsInfo.TryGetValue(streamInfo.Id, out dummy);
                                if (!ReferenceEquals(dummy, streamInfo))
                                {
                                    // Add cached/downloaded download
                                    this.log.Info("Add already downloaded stream to active downloader: " + streamInfo);
                                    download.StreamsInfo[streamDownload.Info.Id] = streamDownload.Info;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.log.Warn("Missing stream (not yet uploaded by remote session): " + streamInfo);
                        download.AbortDownload = true;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot numbers with no entry read as None.
        /// </summary>
        private SnapshotDownloadState GetSnapshotDownloadState(int i)
        {
            SnapshotDownloadState s;
            if (!this.snapshotDownloadStates.TryGetValue(i, out s))
            {
                s = SnapshotDownloadState.None;
            }

            return s;
        }

        public void Dispose()
        {
            // Unsubscribes from the connector before disconnecting it.
            this.remoteClient.Connected -= this.remoteClient_Connected;
            this.remoteClient.Disconnect();
        }

        /// <summary>
        /// The token-less form used by GetSessionSyncDataAsync, which has no token to pass along.
        /// </summary>
        private Task UpdateSessionSyncDataAsync()
        {
            return this.UpdateSessionSyncDataAsync(OpInfoToken.Empty);
        }

        /// <summary>
        /// Sets the change flag and wakes every waiter, whatever changed.
        /// </summary>
        private void UpdateAvailableStreamsWaiters()
        {
            TaskCompletionSource<object>[] waitersCopy = null;

            lock (this.syncRoot)
            {
                this.streamsChangedSinceScan = true;
                waitersCopy = this.availableWaiters.ToArray();
                this.availableWaiters.Clear();
            }

            if (waitersCopy != null && waitersCopy.Length > 0)
            {  
                this.log.Info("Awaking stream waiters");
                foreach (var waiter in waitersCopy)
                {
                    waiter.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// The output channel handed to DownloadStream. Each write goes to the file first and then
        /// updates the speed sample, the resume position and the progress text.
        /// </summary>
        private sealed class SessionDataStreamWriter : RemoteOutputChannel
        {
            private OngoingDownload ongoingDownload;
            private StreamDownload download;

            private MovingAverageCalculator calculator;
            private System.Diagnostics.Stopwatch stopwatch;

            internal SessionDataStreamWriter(OngoingDownload ongoingDownload, StreamDownload download, Stream outputStream, MovingAverageCalculator calculator, System.Diagnostics.Stopwatch stopwatch) : base(outputStream)
            {
                this.ongoingDownload = ongoingDownload;
                this.download = download;
                this.calculator = calculator;
                this.stopwatch = stopwatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);

                // Each sample pairs elapsed receive time in seconds with the bytes in this write.
                this.calculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                
                // Position counts bytes received and is used as the resume offset after a
                // reconnect.
                this.download.Position += count;
                this.ongoingDownload.UpdateDownloadProgress();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
            {
                // The bytes are counted as soon as the write begins, before the asynchronous write
                // completes.
                IAsyncResult ar =  base.BeginWrite(buffer, offset, count, callback, state);

                this.calculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                
                this.download.Position += count;
                this.ongoingDownload.UpdateDownloadProgress();

                return ar;
            }

            public override void WriteByte(byte value)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }
        }

        /// <summary>
        /// Per-stream state shared across downloads: Stream is its temp file and Position the bytes
        /// received so far. State goes from Pending to Ongoing to Downloaded, or back to Pending or
        /// to Failed after an error.
        /// </summary>
        private class StreamDownload
        {
            internal readonly SessionStreamInfo Info;
            internal DownloadState State;
            internal Stream Stream;
            internal long Position;

            internal StreamDownload(SessionStreamInfo info)
            {
                this.Info = info;
            }

            internal enum DownloadState
            {
                Pending, Ongoing, Downloaded, Failed
            }
        }

        /// <summary>
        /// State of one DownloadSyncStreamsAsync(options, token) call, from planning to the result
        /// task.
        /// </summary>
        private class OngoingDownload
        {
            internal readonly QuerySessionOptions Options;

            internal bool AbortDownload;

            private readonly MovingAverageCalculator movingAverage;

            internal readonly OpInfoToken OpToken;

            internal readonly TaskCompletionSource<VersionedAppliedSyncData> Tcs = new TaskCompletionSource<VersionedAppliedSyncData>();

            /// <summary>
            /// Streams for the resulting provider, keyed by Id.
            /// </summary>
            internal Dictionary<Guid, SessionStreamInfo> StreamsInfo = new Dictionary<Guid, SessionStreamInfo>();

            /// <summary>
            /// Entries are never removed, so this set also covers streams that finish downloading
            /// during the run.
            /// </summary>
            internal HashSet<StreamDownload> PendingStreams = new HashSet<StreamDownload>();

            /// <summary>
            /// Snapshot flags planned by the most recent scan.
            /// </summary>
            internal Dictionary<int, SnapshotDownloadState> SnapshotStates = new Dictionary<int, SnapshotDownloadState>();

            internal OngoingDownload(QuerySessionOptions options, MovingAverageCalculator movingAverage, OpInfoToken opToken)
            {
                this.Options = options;
                this.movingAverage = movingAverage;
                this.OpToken = opToken;
            }

            /// <summary>
            /// Sums sizes and received bytes over PendingStreams and shows them in KB, with integer
            /// division. For example, sizes 4096 and 8192 with positions 2048 and 0 show 2 KB of 12
            /// KB. Speed is shown only when the average is a number.
            /// </summary>
            internal void UpdateDownloadProgress()
            {
                long totalExpectedSize = 0;
                long currentSize = 0;

                foreach (var streamDownload in this.PendingStreams)
                {
                    totalExpectedSize += streamDownload.Info.StreamSize;
                    currentSize += streamDownload.Position;
                }

                double averageSpeed = this.movingAverage.AverageY;
                if (!double.IsNaN(averageSpeed))
                {
                    this.OpToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture, "Downloading session data ({0:N0} KB of {1:N0} KB, {2:N0} KB/sec)", currentSize / 1024, totalExpectedSize / 1024, averageSpeed / 1024));
                }
                else
                {
                    this.OpToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture, "Downloading session data ({0:N0} KB of {1:N0} KB)", currentSize / 1024, totalExpectedSize / 1024));
                }

                this.OpToken.SetExpectedTotalProgress(totalExpectedSize);
                this.OpToken.SetProgress(currentSize);
            }
        }
    }
}
