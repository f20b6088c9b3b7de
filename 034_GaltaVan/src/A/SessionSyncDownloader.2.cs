/*
 * Fetches the sync data of one remote profiling session and downloads the session streams a caller
 * asks for, reporting progress and waiting for streams that are not yet uploaded.
 * SyncDataAndStreamsDownloaded starts one run at a time, and ProcessSyncStreams drives it: it
 * first obtains sync data, then repeatedly rescans the wanted streams through
 * UpdateDownloadStreams, fetches pending ones one after another with DownloadStreamAsync, and
 * waits in WaitForPendingStreamAvailable while streams are missing. UpdateSessionSyncData,
 * StreamAvailable and a reconnect end those waits through the shared waiters list and the
 * changedSinceScan flag, all guarded by syncLock. A finished run yields a read-only
 * DownloadedStreamsStorage over the held data streams, and SyncDataAndStreamsApplied later records
 * the applied snapshot flags and releases those streams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Threading;
using GaltaVan.Util;

namespace A
{
    using System.Threading.Tasks;

    /// <summary>
    /// Downloader for a single <see cref="SessionId"/>.
    /// </summary>
    internal class SessionSyncDownloader : IDisposable
    {
        private readonly GaltaVan.Diagnostics.ILogger logger;
        /// <summary>
        /// Non-null only while a run started by SyncDataAndStreamsDownloaded is in progress; it is
        /// what stops a second run from starting.
        /// </summary>
        private SessionSyncDownloader.DownloadState activeState;
        private GaltaVan.Profiler.SessionId sessionId;
        private RemoteAgentConnector connector;
        /// <summary>
        /// Latest sync data, replaced or merged under syncLock; null until the first successful
        /// fetch, and ProcessSyncStreams does not scan until it is set.
        /// </summary>
        private GaltaVan.Profiler.Remote.SessionSyncData syncData;
        /// <summary>
        /// One entry per stream id, kept across runs, so a stream downloaded in an earlier run is
        /// reused as long as its DataStream is still held.
        /// </summary>
        private Dictionary<Guid, SessionSyncDownloader.ActiveDownload> downloads = new Dictionary<Guid, SessionSyncDownloader.ActiveDownload>();
        /// <summary>
        /// Applied snapshot flags, only ever ORed in by SyncDataAndStreamsApplied;
        /// UpdateDownloadStreams reads them to skip snapshot parts already taken.
        /// </summary>
        private Dictionary<int, AFT> snapshotStates = new Dictionary<int, AFT>();
        /// <summary>
        /// Tasks handed out by WaitForPendingStreamAvailable; each wake-up completes and clears the
        /// whole list at once.
        /// </summary>
        private List<TaskCompletionSource<object>> waiters = 
            new List<TaskCompletionSource<object>>();
        private object syncLock = new object();
        /// <summary>
        /// Set by every wake-up and cleared just before each scan, so a change that lands between a
        /// scan and the following wait still ends that wait.
        /// </summary>
        private bool changedSinceScan;
        /// <summary>
        /// Shared with every ProgressStream and DownloadState of a run to produce the transfer
        /// rate; it is seeded with a zero sample here and again after every reset.
        /// </summary>
        private MovingAverageCalculator averageCalculator = new MovingAverageCalculator(10.0);
        /// <summary>
        /// Started before and stopped after each stream transfer, so it measures only time spent
        /// inside transfers.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        private static readonly OpId Operation = new OpId();

        internal SessionSyncDownloader(
            SessionId sessionNo, 
            RemoteAgentConnector connector)
        {
            this.logger = LoggerManager.GetLogger(
                "-GaltaVan.Profiler.Remote.Client.SessionSyncDownloader." + 
                    sessionNo);
            this.sessionId = sessionNo;
            this.connector = connector;

            this.connector.Connect();

            this.connector.Connected += this.Connector_Connected;

            this.averageCalculator.AddDelta(0, 0);
        }

        /// <summary>
        /// A connect counts as a change and wakes waiting runs, so a waiting run rescans once the
        /// connection is back.
        /// </summary>
        private void Connector_Connected(object sender, EventArgs e) => 
            this.AwakenWaiters();

        /// <summary>
        /// Updates session sync data without regard to any state data
        /// </summary>
        internal async Task UpdateSessionSyncDataAsync(OpInfoToken progressToken)
        {
            var agent = connector.SessionService;

            // With no session service the call does nothing and syncData stays as it was.
            if (agent != null)
            {
                try
                {
                    logger.Info("UpdateSessionSyncDataAsync: GetSessionSyncData");
                    // The held SyncChangeCount, or 0 when nothing is held yet, is sent along with
                    // the session id.
                    Task<SessionSyncData> t = Task.Factory.FromAsync<SessionId, int, SessionSyncData>(
                        agent.BeginGetSessionSyncData,
                        agent.EndGetSessionSyncData,
                        this.sessionId,
                        this.syncData != null? this.syncData.SyncChangeCount : 0,
                        null);

                    var newSyncData = await t;
                    // A token cancelled by the time the reply arrives keeps the reply from being
                    // merged.
                    progressToken.CheckCancelled();
                    logger.Info("UpdateSessionSyncDataAsync: SessionSyncData retrieved, updating.");
                    this.UpdateSessionSyncData(newSyncData);
                }
                catch (Exception ex)
                {
                    // Every failure, cancellation included, is only logged here, so callers learn
                    // of it by finding syncData unchanged.
                    logger.Warn("Failed to retrieve session sync data", ex);
                }
            }
        }

        /// <summary>
        /// Returns the held sync data, first refreshing it when nothing is held, when no stream
        /// info is held, or when either caller count is newer than the held one; e.g. held counts 4
        /// and 2 with a request for (4, 3) trigger a refresh, while (3, 2) does not. Because
        /// refresh failures are swallowed, the result can still be older than requested, or null.
        /// </summary>
        internal async Task<SessionSyncData> GetSessionSyncDataAsync(
            int syncChangeCount,
            int streamsSyncChangeCount)
        {
            logger.Info(string.Format("GetSessionSyncDataAsync({0},{1})", syncChangeCount, streamsSyncChangeCount));

            bool needUpdate;
            // Only the decision is taken under the lock; the refresh itself runs outside it.
            lock (syncLock)
            {
                needUpdate = this.syncData == null
                    || syncChangeCount > this.syncData.SyncChangeCount
                    || this.syncData.StreamsInfo == null
                    || streamsSyncChangeCount > this.syncData.StreamsInfo.SyncChangeCount;
            }

            if (needUpdate)
            {
                logger.Info("  GetSessionSyncDataAsync need update.");
                // The refresh runs on the thread pool and the await does not resume on the
                // caller's context.
                await Task.Run(new Func<Task>(this.RefreshSessionSyncDataAsync)).ConfigureAwait(false);
            }

            lock (syncLock)
            {
                return this.syncData;
            }
        }

        /// <summary>
        /// Merges newer data into the held data through SessionSyncData.Merge, or takes it as is
        /// when nothing is held, then wakes every waiting run so it rescans.
        /// </summary>
        internal void UpdateSessionSyncData(SessionSyncData newSyncData)
        {
            lock (syncLock)
            {
                if (this.syncData != null)
                    this.syncData = this.syncData.Merge(newSyncData, logger);
                else
                    this.syncData = newSyncData;
            }

            // Waking happens after the lock is released; AwakenWaiters takes the lock itself.
            this.AwakenWaiters();
        }

        /// <summary>
        /// Marks a change and completes every waiting task. The list is copied and cleared under
        /// the lock and the tasks completed outside it, so continuations that run synchronously do
        /// not run while this call holds syncLock.
        /// </summary>
        private void AwakenWaiters()
        {
            TaskCompletionSource<object>[] cpls = null;

            lock (syncLock)
            {
                changedSinceScan = true;
                cpls = waiters.ToArray();
                waiters.Clear();
            }

            if (cpls != null && cpls.Length > 0)
            {
                logger.Info("Awaking stream waiters");

                foreach (var cpl in cpls)
                {
                    cpl.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// Records what the caller applied from a finished run: snapshot flags are merged into
        /// snapshotStates, and the held data of applied streams is disposed.
        /// </summary>
        internal void SyncDataAndStreamsApplied(RFT fullSyncData)
        {
            logger.Info("SyncDataAndStreamsApplied");

            AW.F(fullSyncData, "fullSyncData");
            var appliedSyncData = fullSyncData.F;
            lock (syncLock)
            {
               if (fullSyncData.E != null)
                {
                    foreach (var kv in fullSyncData.E)
                    {
                        AFT previousState = this.GetSnapshotState(kv.Key);

                        // Flags are ORed, never replaced, so a snapshot's state only gains flags;
                        // e.g. held T plus applied E gives T|E.
                        var newState = kv.Value | previousState;
                        logger.Info("New snapshot download state: " + kv.Key + "=" + newState);
                        this.snapshotStates[kv.Key] = newState;
                    }
                }

                // Each applied stream with a known download is forced to Downloaded and its data
                // released; afterwards UpdateDownloadStreams neither fetches it again nor offers
                // it to a later run, because a Downloaded entry without a DataStream is skipped.
                foreach (var ss in appliedSyncData.StreamsInfo.AllStreams)
                {
                    ActiveDownload s;
                    this.downloads.TryGetValue(ss.Id, out s);
                    if (s != null)
                    {
                        if (s.Status != DownloadStatus.Downloaded)
                        {
                            logger.Warn("  Applied stream not downloaded (?): " + ss);
                            s.Status = DownloadStatus.Downloaded;
                        }

                        if (s.DataStream != null)
                        {
                            logger.Info("  Stream downloaded and applied (disposing): " + ss);
                            s.DataStream.Dispose();
                            s.DataStream = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adapter for Task.Run in GetSessionSyncDataAsync; it passes OpInfoToken.Empty rather than
        /// a caller's token.
        /// </summary>
        private System.Threading.Tasks.Task RefreshSessionSyncDataAsync()
        {
            return this.UpdateSessionSyncDataAsync(OpInfoToken.Empty);
        }

        /// <summary>
        /// Marks one stream of the held sync data as uploaded and wakes waiting runs. An unknown
        /// id, an already available stream or no held data changes nothing and wakes no one.
        /// </summary>
        internal void StreamAvailable(Guid id)
        {
            TaskCompletionSource<object>[] cpls = null;
            lock (syncLock)
            {
                if (this.syncData != null)
                {
                    foreach (var s in this.syncData.StreamsInfo.AllStreams)
                    {
                        if (s.Id == id)
                        {
                            if (s.IsAvailable)
                                break;
                            s.IsAvailable = true;
                            changedSinceScan = true;
                            logger.Info("Stream available: " + s);
                            
                            cpls = waiters.ToArray();
                            waiters.Clear();

                            break;
                        }
                    }
                }
            }

            // As in AwakenWaiters, the waiters were taken inside the lock together with the flag
            // change and are completed only after it is released.
            if (cpls != null && cpls.Length > 0)
            {
                logger.Info("Awaking stream waiters");

                foreach (var cpl in cpls)
                {
                    cpl.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// Starts a download run and returns a task that completes with the run's result, is
        /// cancelled through the progress token, or faults. Only one run may be active; a second
        /// call before the first ends throws.
        /// </summary>
        internal Task<RFT> SyncDataAndStreamsDownloaded(
            STT syncParams, 
            OpInfoToken progressToken)
        {
            lock (syncLock)
            {
                if (this.activeState != null)
                    throw new InvalidOperationException(
                        "Already downloading sync streams.");

                this.stopwatch.Reset();
                this.averageCalculator.Reset();
                this.averageCalculator.AddDelta(0, 0);

                var state = new DownloadState(syncParams, this.averageCalculator, progressToken);
                this.activeState = state;
                // ProcessSyncStreams is async void and runs on this thread up to its first pending
                // await while syncLock is still held; Monitor locks are reentrant, so its own lock
                // statements do not block here.
                this.ProcessSyncStreams(progressToken);
                return state.Completion.Task;
            }
        }

        /// <summary>
        /// Drives one run in two phases: fetch sync data until some exists, then scan, download and
        /// wait until nothing pending, missing or failed remains. The run ends by giving
        /// state.Completion a result, cancellation or exception and clearing activeState; an
        /// exception that reaches the outer catch is handed to ExceptionManager.UnexpectedException
        /// instead.
        /// </summary>
        private async void ProcessSyncStreams(OpInfoToken progressToken)
        {
            try
            {
                // The loop repeats until some sync data exists. After each failed attempt it waits
                // for a connect or new data, and only progress-token cancellation ends it early.
                while (this.syncData == null)
                {
                    lock (syncLock)
                    {
                        // Cleared before fetching, so a wake-up during the fetch makes the wait
                        // below return at once.
                        changedSinceScan = false;
                    }
                    await this.UpdateSessionSyncDataAsync(progressToken);
                    try
                    {
                        progressToken.CheckCancelled();
                        if (this.syncData == null)
                        {
                            progressToken.SetText("Waiting for session data.");
                            await WaitForPendingStreamAvailable(progressToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        lock (syncLock)
                        {
                            var cancelledState = this.activeState;
                            this.activeState = null;
                            if (cancelledState != null)
                                cancelledState.Completion.TrySetCanceled();
                        }

                        return;
                    }
                }

                this.stopwatch.Reset();

                while (true)
                {
                    // activeState is cleared only inside this method, when the run ends, so the
                    // state read here stays the run's state for the whole pass.
                    DownloadState state = this.activeState;
                    ActiveDownload s = null;

                    try
                    {
                        lock (syncLock)
                        {
                            changedSinceScan = false;
                            // Rescans under the lock because other callers change syncData and the
                            // download records; new or newly available streams join the run
                            // between passes.
                            UpdateDownloadStreams(state);
                        }

                        // One stream at a time: the first Pending download the set yields is
                        // fetched, then the loop rescans. Downloading, Downloaded and Failed
                        // entries are not picked.
                        s = state.ActiveDownloads.FirstOrDefault(
                            x => x.Status == DownloadStatus.Pending);
                        if (s != null)
                        {
                            await DownloadStreamAsync(s, this.activeState.ProgressToken);
                        }
                        else
                        {
                            var anyFailed = state.ActiveDownloads.Any(
                                x => x.Status == DownloadStatus.Failed);

                            // A run does not finish while any wanted stream is missing or a
                            // download is Failed; it waits for the next wake-up and rescans.
                            if (state.HasMissingStreams || anyFailed)
                            {
                                if (anyFailed)
                                    logger.Warn("Waiting for failed stream retry (not yet implemented!).");

                                if (state.HasMissingStreams)
                                    logger.Warn("Waiting for missing stream.");

                                progressToken.SetText("Waiting for session data.");
                                await WaitForPendingStreamAvailable(
                                    progressToken);
                            }
                            else
                            {
                                // The result bundles the current syncData, a storage over the
                                // streams collected in state.Streams and the snapshot flags this
                                // run added.
                                lock (syncLock)
                                {
                                    this.activeState = null;

                                    var h = new DownloadedStreamsStorage(this, state.Streams.Values);
                                    state.Completion.SetResult(new RFT(this.syncData, h, state.SnapshotStates));
                                }

                                break;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        lock (syncLock)
                        {
                            this.activeState = null;
                            state.Completion.TrySetCanceled();
                        }

                        break;
                    }
                    catch (Exception ex)
                    {
                        // Remoting failures leave the download Pending, since DownloadStreamAsync
                        // resets it, so the loop logs and tries again on the next pass; any other
                        // exception faults the run.
                        if (ExceptionManager.IsRemotingException(ex))
                        {
                            logger.Warn(string.Format(
                                "Failed to download stream {0}",
                                s != null ? s.Info.Name : "<unknown>"),
                                ex);
                        }
                        else
                        {
                            this.activeState = null;
                            state.Completion.SetException(ex);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        /// <summary>
        /// Recomputes which streams the run needs from the held sync data and registers the
        /// available ones. It resets HasMissingStreams and the run's SnapshotStates, then collects
        /// snapshot delta and full streams, every incremental stream and, when nothing is missing,
        /// the session's full streams into pdStreams keyed by id; an id collected twice makes
        /// Dictionary.Add throw.
        /// </summary>
        private void UpdateDownloadStreams(DownloadState state)
        {
            STT syncParams = state.SyncParams;
            SessionSyncData currentSyncData = this.syncData;

            if (currentSyncData != null)
            {
                Dictionary<Guid, SessionStreamInfo> pdStreams =
                    new Dictionary<Guid, SessionStreamInfo>();

                state.HasMissingStreams = false;
                state.SnapshotStates.Clear();
                SessionSyncStreamsInfo streams = currentSyncData.StreamsInfo;
                // Snapshot streams are considered only when specific snapshots are requested; e.g.
                // requested {2, 5} with snapshots 1 to 3 available caps the range at 3 and sets
                // HasMissingStreams, adds the delta streams of 1 to 3 not yet flagged T, adds the
                // full streams of 2, and finds none for 5, which stays missing.
                if ((syncParams != null) && (syncParams.IncludeSnapshots != null) && (syncParams.IncludeSnapshots.Count > 0))
                {
                    int maxSnapshotId = syncParams.IncludeSnapshots.Max();

                    var snapshotStreams = streams?.SnapshotStreams ?? ArrayUtilities<SnapshotStreamsInfo>.Empty;
                    // A largest requested number of 0 or less skips snapshot streams entirely.
                    if (maxSnapshotId > 0)
                    {
                        int maxAvailableId = snapshotStreams.Count > 0 ?
                            snapshotStreams.Max(x => x.SnapshotNo) : 0;

                        if (maxAvailableId < maxSnapshotId)
                        {
                            state.HasMissingStreams = true;
                            maxSnapshotId = maxAvailableId;
                        }


                        // Delta streams are taken for every available snapshot up to the cap whose
                        // applied flags lack T, not only the requested ones; each such snapshot is
                        // marked T for this run.
                        foreach (var snapshotInfo in snapshotStreams)
                        {
                            if (((this.GetSnapshotState(snapshotInfo.SnapshotNo) & AFT.T) == 0) &&
                                (snapshotInfo.SnapshotNo <= maxSnapshotId))
                            {
                                foreach (var di in snapshotInfo.DeltaStreams)
                                    pdStreams.Add(di.Id, di);
                                state.SnapshotStates[snapshotInfo.SnapshotNo] = AFT.T;
                            }
                        }

                        // Full streams are taken only for requested snapshots other than the empty
                        // header's number whose applied flags lack E. E is added to the run's
                        // flags even when no streams are found, while HasMissingStreams is set so
                        // the run cannot finish.
                        foreach (var snapshotNo in syncParams.IncludeSnapshots)
                        {
                            if ((snapshotNo != SnapshotHeader.Empty.SnapShotNumber) &&
                                ((this.GetSnapshotState(snapshotNo) & AFT.E) == 0))
                            {
                                bool found = false;
                                foreach (var snapshotInfo in snapshotStreams)
                                {
                                    if (snapshotInfo.SnapshotNo == snapshotNo)
                                    {
                                        found = true;
                                        foreach (var fi in snapshotInfo.FullStreams)
                                            pdStreams.Add(fi.Id, fi);
                                    }
                                }

                                {
                                    AFT st;
                                    state.SnapshotStates.TryGetValue(snapshotNo, out st);
                                    state.SnapshotStates[snapshotNo] = (st | AFT.E);
                                }

                                if (!found)
                                {
                                    logger.Info("No streams found for snapshot " + snapshotNo);
                                    state.HasMissingStreams = true;
                                }
                            }
                        }
                    }
                }

                // Incremental streams are collected whatever the sync parameters say.
                if (streams?.IncrementalStreams != null)
                    foreach (var incInfo in streams.IncrementalStreams)
                        foreach (var ii in incInfo.IncrementalStreams)
                            pdStreams.Add(ii.Id, ii);

                // Full session streams are left out while anything is missing, so they are only
                // fetched once every snapshot and incremental stream is available. Real-time
                // streams are included only when the sync parameters ask for them.
                if (!state.HasMissingStreams && streams?.FullStreams != null)
                    foreach (var fi in streams.FullStreams)
                        if ((syncParams != null && syncParams.IncludeRealTime) || !fi.IsRealTime)
                            pdStreams.Add(fi.Id, fi);

                // Unavailable streams set HasMissingStreams; available ones get an ActiveDownload
                // that outlives the run.
                foreach (var info in pdStreams.Values)
                {
                    if (info.IsAvailable)
                    {
                        ActiveDownload d;
                        if (!this.downloads.TryGetValue(info.Id, out d))
                        {
                            logger.Info("New ActiveDownload stream: " + info);
                            d = new ActiveDownload(info);
                            this.downloads.Add(info.Id, d);
                        }

                        // A stream not yet downloaded joins the run when state.Streams does not
                        // hold this same info object; a different object for the same id replaces
                        // the entry, while the set ignores a repeated ActiveDownload.
                        if (d.Status != DownloadStatus.Downloaded)
                        {
                            SessionStreamInfo streamInfo;
                            state.Streams.TryGetValue(info.Id, out streamInfo);
                            if (!ReferenceEquals(streamInfo, info))
                            {
                                logger.Info("Add pending download stream to active downloader: " + info);
                                state.Streams[info.Id] = info;
                                state.ActiveDownloads.Add(d);
                            }
                        }
                        else if (d.DataStream != null)
                        {
                            // A stream finished in an earlier run, with its data still held, is
                            // offered to the storage without a new download and without counting
                            // toward this run's progress; one whose data was released after being
                            // applied is left out.
                            SessionStreamInfo diState;
                            state.Streams.TryGetValue(info.Id, out diState);

                            if (!ReferenceEquals(diState, info))
                            {
                                logger.Info("Add already downloaded stream to active downloader: " + info);
                                state.Streams[d.Info.Id] = d.Info;
                            }
                        }
                    }
                    else
                    {
                        logger.Warn("Missing stream (not yet uploaded by remote session): " + info);
                        state.HasMissingStreams = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applied flags for a snapshot number, with AFT.F for numbers never applied.
        /// </summary>
        private AFT GetSnapshotState(int snapshotNo)
        {
            AFT state;
            if (!this.snapshotStates.TryGetValue(snapshotNo, out state))
                state = AFT.F;
            return state;
        }

        public void Dispose()
        {
            this.connector.Connected -= this.Connector_Connected;
            this.connector.Disconnect();
        }

        /// <summary>
        /// Returns the held data stream itself, rewound to its start, or null unless the download
        /// is Downloaded with data still held; every caller gets the same instance, so reads
        /// through it share one position.
        /// </summary>
        private Stream GetExistingDownloadedStream(Guid id)
        {
            lock (syncLock)
            {
                ActiveDownload s;
                this.downloads.TryGetValue(id, out s);
                if ((s != null) && (s.Status == DownloadStatus.Downloaded) && (s.DataStream != null))
                {
                    s.DataStream.Seek(0, SeekOrigin.Begin);
                    return s.DataStream;
                }
                return null;
            }
        }

        /// <summary>
        /// Downloading resumes from DownloadedBytes when a data stream is already held. On
        /// cancellation or a remoting error the partial data is discarded, and the stream returns to
        /// Pending so it is retried from byte 0. Any other error marks the stream Failed and is
        /// rethrown as a ProfilerException.
        /// </summary>
        private async Task DownloadStreamAsync(ActiveDownload stream, OpInfoToken progressToken)
        {
            progressToken.CheckCancelled();

            // When no service is at hand, the connection is awaited and the rate figures are reset
            // so samples from before it do not blend into the new rate.
            AST service = this.connector.A;
            if (service == null)
            {
                progressToken.SetText("Connecting to download service");
                service = await this.connector.LT(progressToken.CancellationToken);
                progressToken.SetText("Downloading session data");
                this.stopwatch.Reset();
                this.averageCalculator.Reset();
                this.averageCalculator.AddDelta(0, 0);
            }

            if (service == null)
                throw new InvalidOperationException("Not connected.");

            // An existing data stream is positioned at DownloadedBytes so the transfer continues
            // from there; otherwise a fresh stream from LV.N() is attached to the download.
            Stream ss = stream.DataStream;
            if (ss != null)
            {
                ss.Seek(stream.DownloadedBytes, SeekOrigin.Begin);
            }
            else
            {
                ss = LV.N();
                stream.DataStream = ss;
            }

            try
            {
                // Every write through the wrapper updates the byte count, the rate samples and the
                // run's progress text.
                ProgressStream output = new ProgressStream(
                    this.activeState, stream, ss, this.averageCalculator, this.stopwatch);

                stream.Status = DownloadStatus.Downloading;
                this.stopwatch.Start();
                // The stream's id, the wrapper and the starting offset go to the service; the
                // await does not resume on the caller's context.
                await service.E(
                    stream.Info.Id,
                    output,
                    stream.DownloadedBytes,
                    progressToken).ConfigureAwait(false);
                this.stopwatch.Stop();
                lock (syncLock)
                {
                    logger.Info("Stream downloaded: " + stream.Info);
                    stream.Status = DownloadStatus.Downloaded;
                }
            }
            catch (Exception ex)
            {
                if (ss != null)
                    ss.Close();

                lock (syncLock)
                {
                    stream.DownloadedBytes = 0;
                    stream.DataStream = null;
                    if (ex is OperationCanceledException)
                    {
                        stream.Status = DownloadStatus.Pending;
                    }
                    else if (ExceptionManager.IsRemotingException(ex))
                    {
                        logger.Warn(string.Format("Communication error when downloading session stream '{0}'.",
                            stream.Info), ex);
                        stream.Status = DownloadStatus.Pending;
                    }
                    else
                    {
                        stream.Status = DownloadStatus.Failed;
                        logger.Error(string.Format("Failed to download session stream '{0}'.",
                            stream.Info), ex);
                        // The ProfilerException thrown here carries only the stream name; the
                        // original exception reaches only the log.
                        throw new ProfilerException(string.Format("Failed to download session stream '{0}'.",
                            stream.Info.Name));
                    }
                }
                // Cancellation and remoting errors are rethrown unchanged so ProcessSyncStreams
                // can tell them apart.
                throw;
            }
            finally
            {
                this.stopwatch.Stop();
            }
        }

        /// <summary>
        /// Returns a task that completes at the next wake-up or is cancelled with the progress
        /// token; the cancellation callback also removes the task so cancelled waits do not stay in
        /// the list.
        /// </summary>
        private Task WaitForPendingStreamAvailable(OpInfoToken progressToken)
        {
            var t = new TaskCompletionSource<object>();
            lock (syncLock)
            {
                // A change since the last scan ends the wait at once, so a wake-up that came
                // before this waiter was added is not lost.
                if (changedSinceScan)
                    return Task.FromResult<object>(null);
                waiters.Add(t);
                progressToken.RegisterCancellationCallback(() =>
                {
                    lock (syncLock)
                    {
                        waiters.Remove(t);
                    }
                    t.TrySetCanceled();
                });
                return t.Task;
            }
        }

        /// <summary>
        /// Read-only HY view over the streams a finished run collected; each read resolves a name
        /// to a stream info and then to the downloader's held data, and members that would write
        /// throw NotSupportedException.
        /// </summary>
        private class DownloadedStreamsStorage : HY
        {
            private SessionSyncDownloader downloader;
            private ICollection<GaltaVan.Profiler.Remote.SessionStreamInfo> streams;
            internal DownloadedStreamsStorage(SessionSyncDownloader downloader, ICollection<GaltaVan.Profiler.Remote.SessionStreamInfo> streams)
            {
                this.downloader = downloader;
                this.streams = streams;
            }

            public override bool V
            {
                get
                {
                    return true;
                }
            }

            public override bool G
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Total size of all streams with the name, 0 when none match; it never returns null.
            /// </summary>
            public override long? Z(string name)
            {
                return this.streams.Sum(x => x.Name == name ? x.StreamSize : 0);
            }

            /// <summary>
            /// Number of streams sharing the name, which bounds the indexes R can resolve.
            /// </summary>
            public override int A(string name)
            {
                return this.streams.Count(x => x.Name == name);
            }

            /// <summary>
            /// Picks the index-th stream with the name in SyncChangeCount order, reads its held
            /// data as a zip archive and opens the entry of the same name; null when the index is
            /// out of range or the data is no longer held.
            /// </summary>
            public override Stream R(string name, int index)
            {
                var ssi = this.GetInfo(name, index);
                if (ssi != null)
                {
                    var s = this.downloader.GetExistingDownloadedStream(ssi.Id);
                    if (s != null)
                    {
                        var zf = ZipFile.ReadRaw(s);
                        var ze = zf[name];
                        return ze.OpenReader();
                    }
                }
                return null;
            }

            /// <summary>
            /// Takes the single stream with the name and extracts its same-named entry into a
            /// temporary file opened with DeleteOnClose, rewound and owned by the caller, so
            /// closing it deletes the file. SingleOrDefault throws when more than one stream has
            /// the name; a missing stream, data or entry gives null.
            /// </summary>
            public override Stream FT(string name)
            {
                var ssi = this.GetInfo(name, -1);
                if (ssi != null)
                {
                    var s = this.downloader.GetExistingDownloadedStream(ssi.Id);
                    if (s != null)
                    {
                        var zf = ZipFile.ReadRaw(s);
                        var ze = zf[name];
                        if (ze != null)
                        {
                            var ts = new FileStream(Path.GetTempPath() + Path.GetRandomFileName(),
                            FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                            try
                            {
                                ze.Extract(ts);
                                ts.Seek(0, SeekOrigin.Begin);
                            }
                            catch
                            {
                                // Disposing the file on a failed extract deletes it before the
                                // error is rethrown.
                                ts.Dispose();
                                throw;
                            }
                            return ts;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// A negative index asks for the one stream with the name; otherwise streams are
            /// ordered by SyncChangeCount, e.g. counts 7, 3 and 5 give the count-3 stream for index
            /// 0, the count-7 stream for index 2 and null for index 3.
            /// </summary>
            private GaltaVan.Profiler.Remote.SessionStreamInfo GetInfo(string name, int index)
            {
                if (index < 0)
                {
                    return this.streams.SingleOrDefault(x => x.Name == name);
                }
                else
                {
                    return
                        this.streams.Where(x => x.Name == name).
                        OrderBy(x => x.SyncChangeCount).
                        ElementAtOrDefault(index);
                }
            }

            public override Stream TT(string name)
            {
                throw new NotSupportedException();
            }

            public override void ET(string name, SY ic)
            {
                throw new NotSupportedException();
            }

            public override void ET(string name, NY ic, KY options)
            {
                throw new NotSupportedException();
            }

            public override void ET(string name, NY ic)
            {
                throw new NotSupportedException();
            }

            public override void ET(string name, Stream ss)
            {
                throw new NotSupportedException();
            }

            public override void OT(string name, LY oc)
            {
                throw new NotSupportedException();
            }

            public override void ST(string name, Stream ss)
            {
                throw new NotSupportedException();
            }

            public override void LT()
            {
                throw new NotSupportedException();
            }

            public override void NT(string name)
            {
                throw new NotSupportedException();
            }

            public override void KT(string name)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// True when any collected stream has the name, whether or not its data is still held.
            /// </summary>
            public override bool BT(string name)
            {
                foreach (var s in this.streams)
                {
                    if (s.Name == name)
                        return true;
                }
                return false;
            }

            public override void JT(HY target, string targetName, string searchPattern)
            {
                throw new NotSupportedException();
            }
        }

    /// <summary>
    /// Internal download status.
    /// </summary>
        private enum DownloadStatus
        {
            /// <summary>
            /// Pending is the enum's zero value, so a new ActiveDownload starts Pending. Downloads
            /// move Pending, Downloading, Downloaded; they fall back to Pending after cancellation
            /// or a remoting error and become Failed on any other error.
            /// </summary>
            Pending,
            Downloading,
            Downloaded,
            Failed
        }

        /// <summary>
        /// Per-stream record shared by every run: status, held data and bytes received, changed by
        /// DownloadStreamAsync, ProgressStream and SyncDataAndStreamsApplied.
        /// </summary>
        private class ActiveDownload
        {
            internal readonly SessionStreamInfo Info;
            internal DownloadStatus Status;
            internal Stream DataStream;
            internal long DownloadedBytes;

            internal ActiveDownload(SessionStreamInfo info)
            {
                this.Info = info;
            }
        }

        /// <summary>
        /// Wraps the download's data stream so each write feeds the rate samples, the download's
        /// byte count and the run's progress text.
        /// </summary>
        private sealed class ProgressStream : EY
        {
            private DownloadState state;
            private ActiveDownload download;
            private MovingAverageCalculator averageCalculator;
            private Stopwatch stopwatch;

            internal ProgressStream(DownloadState state, ActiveDownload download,
                 Stream s,
                 MovingAverageCalculator avgCalc,
                 Stopwatch sw)
                : base(s)
            {
                this.state = state;
                this.download = download;
                this.averageCalculator = avgCalc;
                this.stopwatch = sw;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                // Each sample pairs the stopwatch time in seconds with the byte count of this
                // write.
                this.averageCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.DownloadedBytes += count;
                this.state.UpdateProgress();
            }

            /// <summary>
            /// BeginWrite counts the bytes when the write starts, not when it completes.
            /// </summary>
            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                var result = base.BeginWrite(buffer, offset, count, callback, state);
                this.averageCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.DownloadedBytes += count;
                this.state.UpdateProgress();
                return result;
            }

            /// <summary>
            /// Single-byte writes are refused, so data must arrive through Write or BeginWrite.
            /// </summary>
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
        /// Per-run bookkeeping: the parameters, the streams and downloads the run collected, the
        /// snapshot flags it adds and the completion task handed to the caller.
        /// </summary>
        private class DownloadState
        {
            internal readonly STT SyncParams;
            /// <summary>
            /// Recomputed on every scan; while true the run waits instead of finishing, and the
            /// session's full streams are not collected.
            /// </summary>
            internal bool HasMissingStreams;
            private readonly MovingAverageCalculator averageCalculator;
            internal readonly OpInfoToken ProgressToken;

            internal readonly TaskCompletionSource<RFT> Completion =
                new TaskCompletionSource<RFT>();
            /// <summary>
            /// Stream infos by id that the finished run's storage will serve, including ones
            /// downloaded in earlier runs.
            /// </summary>
            internal Dictionary<Guid, SessionStreamInfo> Streams =
               new Dictionary<Guid, SessionStreamInfo>();
            /// <summary>
            /// Downloads this run had to fetch; progress totals are summed over this set.
            /// </summary>
            internal HashSet<ActiveDownload> ActiveDownloads = new HashSet<ActiveDownload>();
            internal Dictionary<int, AFT> SnapshotStates = new Dictionary<int, AFT>();


            internal DownloadState(
                STT syncParams,
                MovingAverageCalculator avgCalc,
                OpInfoToken progressToken)
            {
                this.SyncParams = syncParams;
                this.averageCalculator = avgCalc;
                this.ProgressToken = progressToken;
            }

            /// <summary>
            /// Progress covers every download in the run, finished ones included, in whole KB by
            /// integer division; e.g. streams of 2,097,152 and 1,048,576 bytes with the first done
            /// and 524,288 bytes of the second give 2560 KB of 3072 KB. The rate is left out while
            /// the calculator's average is NaN.
            /// </summary>
            internal void UpdateProgress()
            {
                long max = 0;
                long progress = 0;

                foreach (var s in this.ActiveDownloads)
                {
                    max += s.Info.StreamSize;
                    progress += s.DownloadedBytes;
                }

                double avg = averageCalculator.AverageY;
                if (!double.IsNaN(avg))
                {
                    ProgressToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB, {2:N0} KB/sec)",
                        progress / 1024, max / 1024, avg / 1024));
                }
                else
                {
                    ProgressToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB)",
                        progress / 1024, max / 1024));
                }

                // Expected total and progress are reported in bytes, not KB.
                ProgressToken.SetExpectedTotalProgress(max);
                ProgressToken.SetProgress(progress);
            }
        }
    }
}
