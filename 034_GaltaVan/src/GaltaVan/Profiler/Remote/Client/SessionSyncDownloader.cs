/*
 * Downloads the data streams of a remote profiler session into local temporary streams and exposes
 * them as a read-only session view. A caller starts one operation at a time with
 * DownloadSyncAndSnapshots; a background loop fetches sync data, works out which streams the
 * request needs, downloads them one after another and completes the returned task with the sync
 * data, a RemoteSessionData over the downloaded streams and the snapshot states reached. When
 * required streams are not uploaded yet, the loop waits on tasks that UpdateSyncData,
 * SetStreamAvailable and a reconnect complete. Downloaded streams are kept per id across
 * operations until SyncDataAndStreamsApplied disposes them, and shared state is guarded by a
 * single lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Threading;
using GaltaVan.Util;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Owns the remote connector for one session: the constructor connects it and Dispose
    /// disconnects it.
    /// </summary>
    internal class SessionSyncDownloader : IDisposable
    {
        /// <summary>
        /// Per-stream lifecycle: New streams are picked first, Downloading is set while a transfer
        /// runs, Downloaded ends it, and Failed marks an unexpected error that the loop may pick
        /// again when nothing New is left.
        /// </summary>
        private enum DownloadState
        {
            New,
            Downloading,
            Downloaded,
            Failed
        }

        /// <summary>
        /// Local download record for one remote stream, kept in knownLocalStreams so it survives
        /// from one operation to the next.
        /// </summary>
        private class DownloadStreamInfo
        {
            internal readonly SessionStreamInfo Info;

            /// <summary>
            /// Written under lockObj when a transfer finishes or fails, and read by
            /// GetDownloadStream and by the scan.
            /// </summary>
            internal DownloadState State;

            /// <summary>
            /// Holds the downloaded bytes; null before the first transfer, after a failure, or once
            /// SyncDataAndStreamsApplied has disposed it.
            /// </summary>
            internal Stream? TempStream;

            /// <summary>
            /// Byte count written so far, advanced by StreamTempStream and reset to 0 on failure;
            /// it is also the resume offset passed to the download call.
            /// </summary>
            internal long Downloaded;

            internal DownloadStreamInfo(SessionStreamInfo info)
            {
                Info = info;
            }
        }

        /// <summary>
        /// State of the one running DownloadSyncAndSnapshots operation; DownloadFilesAsync rebuilds
        /// its collections on every scan and completes TaskSource exactly once, with a result, a
        /// cancel or an exception.
        /// </summary>
        private class SyncAndSnapshotDownloadData
        {
            internal readonly BlockViewRequest? RequestSettings;

            /// <summary>
            /// Set during a scan when a requested snapshot or an available-for-download stream is
            /// missing; while it is true the loop waits for new data instead of finishing.
            /// </summary>
            internal bool CriticalMissingStream;

            private readonly MovingAverageCalculator progressCalculator;

            internal readonly OpInfoToken OpToken;

            readonly internal TaskCompletionSource<OpInfoAndSyncData?> TaskSource = new TaskCompletionSource<OpInfoAndSyncData?>();

            /// <summary>
            /// Streams by id that make up the session view handed back in the result; cleared and
            /// refilled on every scan.
            /// </summary>
            internal Dictionary<Guid, SessionStreamInfo> ActiveDownloads = new Dictionary<Guid, SessionStreamInfo>();

            /// <summary>
            /// Streams to transfer in this operation. Entries are never removed here, so finished
            /// streams stay in the set and keep counting toward the progress totals.
            /// </summary>
            internal HashSet<DownloadStreamInfo> PendingDownloads = new HashSet<DownloadStreamInfo>();

            /// <summary>
            /// Snapshot flags reached by this operation; they are returned to the caller and only
            /// become global through SyncDataAndStreamsApplied.
            /// </summary>
            internal Dictionary<int, SnapshotDownloadState> SnapshotDownloadStates = new Dictionary<int, SnapshotDownloadState>();

            internal SyncAndSnapshotDownloadData(BlockViewRequest? requestSettings, MovingAverageCalculator progressCalculator, OpInfoToken opToken)
            {
                RequestSettings = requestSettings;
                this.progressCalculator = progressCalculator;
                this.OpToken = opToken;
            }

            /// <summary>
            /// Recomputes totals over every pending stream and reports them on the op token. For
            /// example, streams of 3,145,728 and 1,048,576 bytes with 1,048,576 bytes received read
            /// "1,024 KB of 4,096 KB"; the integer division truncates partial kilobytes.
            /// </summary>
            internal void UpdateDownloadProgress()
            {
                long totalExpectedSize = 0;
                long totalDownloaded = 0;

                foreach (var downloadInfo in PendingDownloads)
                {
                    totalExpectedSize += downloadInfo.Info.StreamSize;
                    totalDownloaded += downloadInfo.Downloaded;
                }

                // The averaged bytes per second; the calculator yields NaN when it has no rate
                // yet, and the shorter message without a speed is used then.
                double rate = progressCalculator.AverageY;

                if (!double.IsNaN(rate))
                    OpToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB, {2:N0} KB/sec)",
                        totalDownloaded / 1024,
                        totalExpectedSize / 1024,
                        rate / 1024));
                else
                    OpToken.SetText(string.Format(ProfilerCultureInfo.CurrentCulture,
                        "Downloading session data ({0:N0} KB of {1:N0} KB)",
                        totalDownloaded / 1024,
                        totalExpectedSize / 1024));
                // Progress goes out in raw bytes, not kilobytes, so the expected total and the
                // current value use the same unit as StreamSize.
                OpToken.SetExpectedTotalProgress(totalExpectedSize);
                OpToken.SetProgress(totalDownloaded);
            }
        }

        /// <summary>
        /// Pass-through stream that counts every buffer written into a download's temp stream and
        /// feeds the rate calculator and the operation's progress text.
        /// </summary>
        private class StreamTempStream : StreamWrapper
        {
            private readonly SyncAndSnapshotDownloadData downloadData;
            private readonly DownloadStreamInfo downloadStreamInfo;
            private readonly MovingAverageCalculator progressCalculator;
            private readonly Stopwatch stopWatch;

            internal StreamTempStream(SyncAndSnapshotDownloadData downloadData, DownloadStreamInfo downloadStreamInfo, Stream stream,
                MovingAverageCalculator progressCalculator, Stopwatch stopWatch)
                : base(stream)
            {
                this.downloadData = downloadData;
                this.downloadStreamInfo = downloadStreamInfo;
                this.progressCalculator = progressCalculator;
                this.stopWatch = stopWatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The bytes are written before they are counted, so a write that throws adds
                // nothing to Downloaded.
                base.Write(buffer, offset, count);

                // The sample is taken at the shared stopwatch's elapsed time, which only runs
                // while DownloadData is transferring, so the rate ignores connect and wait time.
                progressCalculator.AddDelta(stopWatch.Elapsed.TotalSeconds, count);

                downloadStreamInfo.Downloaded += count;
                downloadData.UpdateDownloadProgress();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                // Counted as soon as the write is started rather than when it completes, so
                // progress may run ahead of the data actually stored.
                IAsyncResult result = base.BeginWrite(buffer, offset, count, callback, state);

                progressCalculator.AddDelta(stopWatch.Elapsed.TotalSeconds, count);

                downloadStreamInfo.Downloaded += count;
                downloadData.UpdateDownloadProgress();

                return result;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are rejected, so the download client must write through the
                // buffer overloads that do the counting.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }
        }

        /// <summary>
        /// Read-only session data over the streams of one finished operation. Every read goes back
        /// to the downloader's shared temp streams, and every write, change or copy method throws
        /// NotSupportedException.
        /// </summary>
        private class RemoteSessionData : VirtualSessionData
        {
            private SessionSyncDownloader downloader;
            /// <summary>
            /// The ActiveDownloads values of the finished operation; a name can occur several
            /// times, once per sync part.
            /// </summary>
            private ICollection<SessionStreamInfo> files;

            internal RemoteSessionData(SessionSyncDownloader downloader, ICollection<SessionStreamInfo> files)
            {
                this.downloader = downloader;
                this.files = files;
            }

            /// <summary>
            /// Reported as local because every read is served from downloaded temp streams, never
            /// from the remote agent.
            /// </summary>
            public override bool IsLocal => true;

            public override bool IsWriteable => false;

            /// <summary>
            /// Adds up the sizes of all sync parts with this name; an unknown name gives 0, not
            /// null.
            /// </summary>
            public override long? GetFileSize(string name)
            {
                return files.Sum(f => f.Name == name ? f.StreamSize : 0);
            }

            public override int GetFileSyncCount(string name)
            {
                return files.Count(f => f.Name == name);
            }

            /// <summary>
            /// Reads entry name from the fileNo-th sync part. The downloaded stream is a zip
            /// archive, read raw, and the reader returned is positioned on that entry. Null comes
            /// back when the part does not exist or its data is no longer held locally.
            /// </summary>
            public override Stream? OpenRead(string name, int fileNo)
            {
                SessionStreamInfo? info = FindFile(name, fileNo);

                if (info != null)
                {
                    Stream? stream = downloader.GetDownloadStream(info.Id);
                    if (stream != null)
                    {
                        // GetDownloadStream hands out the same shared stream each time after
                        // rewinding it, so two readers opened over one part share a position.
                        ZipFile zip = ZipFile.ReadRaw(stream);
                        return zip[name].OpenReader();
                    }
                }

                return null;
            }

            /// <summary>
            /// Extracts the single part named name into a new temporary file that the OS deletes
            /// when the returned stream is closed; the caller owns that stream.
            /// </summary>
            public override Stream? OpenTempStream(string name)
            {
                SessionStreamInfo? info = FindFile(name, -1);

                if (info != null)
                {
                    Stream? stream = downloader.GetDownloadStream(info.Id);

                    if (stream != null)
                    {
                        ZipFile zip = ZipFile.ReadRaw(stream);

                        ZipEntry entry = zip[name];
                        if (entry != null)
                        {

                            // FileMode.CreateNew fails rather than overwrite an existing file if
                            // the random name is already taken.
                            Stream tempStream = new FileStream(Path.GetTempPath() + Path.GetRandomFileName(), FileMode.CreateNew,
                                FileAccess.ReadWrite, FileShare.None, 4096,
                                FileOptions.DeleteOnClose);

                            try
                            {
                                entry.Extract(tempStream);
                                // Rewinds so the caller reads the extracted data from the start
                                // rather than from the end left by Extract.
                                tempStream.Seek(0, SeekOrigin.Begin);
                            }
                            catch
                            {
                                // The temp file is closed, and so deleted, before the exception is
                                // passed on, since no caller will receive it.
                                tempStream.Dispose();
                                throw;
                            }

                            return tempStream;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// A negative fileNo asks for the only part with that name; SingleOrDefault throws
            /// InvalidOperationException when there are several. Otherwise parts are ordered by
            /// SyncChangeCount: parts with counts 5, 2 and 9 and fileNo 1 give the one with count
            /// 5, and an index past the end gives null.
            /// </summary>
            private SessionStreamInfo? FindFile(string name, int fileNo)
            {
                SessionStreamInfo? info = null;
                if (fileNo < 0)
                    info = files.SingleOrDefault(f => f.Name == name);
                else
                {
                    info = files.Where(f => f.Name == name).OrderBy(f => f.SyncChangeCount).ElementAtOrDefault(fileNo);
                }

                return info;
            }

            public override Stream OpenWrite(string name)
            {
                throw new NotSupportedException();
            }

            public override void WriteFile(string name, SessionDataWriteHandler perform)
            {
                throw new NotSupportedException();
            }

            public override void WriteFile(string name, SessionDataStreamHandler perform, SessionDataFinalizeHandler finalize)
            {
                throw new NotSupportedException();
            }

            public override void WriteFile(string name, SessionDataStreamHandler perform)
            {
                throw new NotSupportedException();
            }

            public override void WriteFile(string name, Stream innerStream)
            {
                throw new NotSupportedException();
            }

            public override void UpdateFile(string name, SessionDataUpdateHandler update)
            {
                throw new NotSupportedException();
            }

            public override void AddRawFile(string name, Stream stream)
            {
                throw new NotSupportedException();
            }

            public override void ClearChanges()
            {
                throw new NotSupportedException();
            }

            public override void Delete(string name)
            {
                throw new NotSupportedException();
            }

            public override void Commit()
            {
                throw new NotSupportedException();
            }

            public override bool Exists(string name)
            {
                return files.Any(f => f.Name == name);
            }

            public override void Copy(VirtualSessionData otherData, string includeName, string? excludeName)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Logger name carries the session id, so messages from different sessions can be told
        /// apart.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Non-null exactly while an operation runs; DownloadSyncAndSnapshots refuses to start a
        /// second one until the loop clears it.
        /// </summary>
        private SyncAndSnapshotDownloadData? activeData;

        /// <summary>
        /// Session whose sync data and streams are requested from the remote service.
        /// </summary>
        private SessionId sessionId;

        private RemoteAgentConnector remoteConnector;

        /// <summary>
        /// Latest sync data, built by merging every update into what was already held; null until
        /// the first successful fetch.
        /// </summary>
        private SessionSyncData? sessionSyncData;
        /// <summary>
        /// Download records by stream id, shared by all operations so a stream fetched once is not
        /// fetched again.
        /// </summary>
        private Dictionary<Guid, DownloadStreamInfo> knownLocalStreams = new Dictionary<Guid, DownloadStreamInfo>();
        /// <summary>
        /// Snapshot flags that have been applied, combined with bitwise OR in
        /// SyncDataAndStreamsApplied and consulted by each scan.
        /// </summary>
        private Dictionary<int, SnapshotDownloadState> downloadSnapshotStates = new Dictionary<int, SnapshotDownloadState>();
        /// <summary>
        /// Tasks that waiting loops await; completing and clearing them wakes every waiter at once.
        /// </summary>
        private List<TaskCompletionSource<object?>> streamWaiters = new List<TaskCompletionSource<object?>>();
        private object lockObj = new object();
        /// <summary>
        /// Set by every wake-up and cleared before each scan, so a change arriving between a scan
        /// and the following wait makes the wait return at once instead of being lost.
        /// </summary>
        private bool streamsChangedSinceScan;

        /// <summary>
        /// Shared with StreamTempStream and reset at the start of each operation and after each
        /// reconnect.
        /// </summary>
        private MovingAverageCalculator progressCalculator = new MovingAverageCalculator(10);

        /// <summary>
        /// Runs only during a stream transfer, giving the time axis for the rate samples.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();

        internal SessionSyncDownloader(SessionId sessionId, RemoteAgentConnector remoteConnector)
        {
            this.logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.SessionSyncDownloader." + sessionId.ToString());
            this.sessionId = sessionId;
            this.remoteConnector = remoteConnector;
            // Connect is called before the handler is attached, so a Connected event raised during
            // that call does not reach Client_Connected.
            this.remoteConnector.Connect();
            this.remoteConnector.Connected += Client_Connected;
            // Seeds a zero sample at time zero, as is done again whenever the stopwatch is reset,
            // so the first real write has a starting point for the rate.
            progressCalculator.AddDelta(0, 0);
        }

        private static readonly OpId TryKeepSyncedOpId = new OpId();

        /// <summary>
        /// A new connection may make pending downloads possible, so waiting loops are woken to scan
        /// again.
        /// </summary>
        private void Client_Connected(object? sender, EventArgs e)
        {
            NotifyStreamAwaiters();
        }

        /// <summary>
        /// Fetches sync changes since the count held locally, or from 0 when nothing is held, and
        /// merges them in. Any exception, including one from CheckCancelled, is only logged, so the
        /// caller sees no failure and the held data stays as it was.
        /// </summary>
        internal async Task UpdateSessionSyncDataAsync(OpInfoToken opToken)
        {
            IProfilerSessionServiceClient? client = remoteConnector.SessionService;
            if (client != null)
            {
                try
                {
                    logger.Info("UpdateSessionSyncDataAsync: GetSessionSyncData");

                    var sessionSyncData = await Task.Factory.FromAsync<SessionId, int, SessionSyncData>(client.BeginGetSessionSyncData, client.EndGetSessionSyncData, sessionId,
                        this.sessionSyncData != null ? this.sessionSyncData.SyncChangeCount : 0, null);

                    opToken.CheckCancelled();
                    logger.Info("UpdateSessionSyncDataAsync: SessionSyncData retrieved, updating.");

                    UpdateSyncData(sessionSyncData);
                }
                catch (Exception x)
                {
                    logger.Warn("Failed to retrieve session sync data", x);
                }
            }
        }

        /// <summary>
        /// Refreshes only when the caller has seen newer data than held: with a held
        /// SyncChangeCount of 4, a request for 6 triggers a fetch, one for 3 does not. Whatever is
        /// held afterwards is returned, even when the refresh failed.
        /// </summary>
        internal async Task<SessionSyncData?> GetSessionSyncDataAsync(int syncChangeCount, int streamsChangeCount)
        {
            logger.Info(string.Format("GetSessionSyncDataAsync({0},{1})", syncChangeCount, streamsChangeCount));

            bool needsUpdate;
            lock (lockObj)
            {
                needsUpdate = this.sessionSyncData == null
                    || syncChangeCount > this.sessionSyncData.SyncChangeCount
                    || this.sessionSyncData.StreamsInfo == null
                    || streamsChangeCount > this.sessionSyncData.StreamsInfo.SyncChangeCount;
            }

            if (needsUpdate)
            {
                logger.Info("  GetSessionSyncDataAsync need update.");
                // The refresh runs with the empty token, so it cannot be cancelled from here.
                await Task.Run(() => this.UpdateSessionSyncDataAsync(OpInfoToken.Empty)).ConfigureAwait(false);
            }

            lock (lockObj)
            {
                return this.sessionSyncData;
            }
        }

        /// <summary>
        /// Merges new sync data under the lock and then wakes waiters outside it, so their
        /// continuations never run while the lock is held.
        /// </summary>
        internal void UpdateSyncData(SessionSyncData sessionSyncData)
        {
            lock (lockObj)
            {
                if (this.sessionSyncData != null)
                    this.sessionSyncData = this.sessionSyncData.Merge(sessionSyncData, logger);
                else
                    this.sessionSyncData = sessionSyncData;
            }
            NotifyStreamAwaiters();
        }

        /// <summary>
        /// Marks a change and takes and clears the waiter list under the lock; the tasks are
        /// completed afterwards, outside it. TrySetResult tolerates a waiter that its cancellation
        /// callback has already cancelled.
        /// </summary>
        private void NotifyStreamAwaiters()
        {
            TaskCompletionSource<object?>[]? currentWaiters = null;

            lock (lockObj)
            {
                streamsChangedSinceScan = true;
                currentWaiters = streamWaiters.ToArray();
                streamWaiters.Clear();
            }

            if (currentWaiters != null && currentWaiters.Length > 0)
            {
                logger.Info("Awaking stream waiters");
                foreach (var waiter in currentWaiters)
                {
                    waiter.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// Called once the caller has applied an operation's result: snapshot flags are added to
        /// the global ones, and every applied stream held locally is marked Downloaded and its temp
        /// stream disposed. After this, GetDownloadStream returns null for those streams and later
        /// scans leave them out of both lists.
        /// </summary>
        internal void SyncDataAndStreamsApplied(OpInfoAndSyncData fullSyncData)
        {
            logger.Info("SyncDataAndStreamsApplied");
            ArgumentChecks.NotNull(fullSyncData, "fullSyncData");
            var currentSyncData = fullSyncData.SyncData;

            lock (lockObj)
            {
                if (fullSyncData.SnapshotDownloadStates != null)
                {
                    foreach (var entry in fullSyncData.SnapshotDownloadStates)
                    {
                        var currentState = GetSnapshotState(entry.Key);
                        // OR keeps flags already reached earlier: a snapshot holding
                        // DeltasDownloaded that now gains FullDataDownloaded ends up with both.
                        var newState = entry.Value | currentState;
                        logger.Info("New snapshot download state: " + entry.Key + "=" + newState);
                        downloadSnapshotStates[entry.Key] = newState;
                    }
                }

                foreach (var info in currentSyncData.StreamsInfo.AllStreams)
                {
                    DownloadStreamInfo? downloadInfo;
                    knownLocalStreams.TryGetValue(info.Id, out downloadInfo);

                    if (downloadInfo != null)
                    {
                        if (downloadInfo.State != DownloadState.Downloaded)
                        {
                            logger.Warn("  Applied stream not downloaded (?): " + info);
                            downloadInfo.State = DownloadState.Downloaded;
                        }

                        if (downloadInfo.TempStream != null)
                        {
                            logger.Info("  Stream downloaded and applied (disposing): " + info);
                            downloadInfo.TempStream.Dispose();
                            downloadInfo.TempStream = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wakes waiters only when a known stream changes from unavailable to available; an unknown
        /// id or a stream already available changes nothing.
        /// </summary>
        internal void SetStreamAvailable(Guid streamId)
        {
            TaskCompletionSource<object?>[]? currentWaiters = null;

            lock (lockObj)
            {
                if (this.sessionSyncData != null)
                {
                    foreach (var info in this.sessionSyncData.StreamsInfo.AllStreams)
                    {
                        if (info.Id == streamId)
                        {
                            if (!info.IsAvailable)
                            {
                                info.IsAvailable = true;
                                streamsChangedSinceScan = true;
                                logger.Info("Stream available: " + info);
                                currentWaiters = streamWaiters.ToArray();
                                streamWaiters.Clear();
                            }
                            break;
                        }
                    }
                }
            }

            if (currentWaiters != null && currentWaiters.Length > 0)
            {
                logger.Info("Awaking stream waiters");
                foreach (var waiter in currentWaiters)
                {
                    waiter.TrySetResult(null);
                }
            }
        }

        /// <summary>
        /// Starts the single download operation and returns its task at once. Progress is reset and
        /// seeded before the loop starts, and the loop is launched inside the lock, so it cannot
        /// touch activeData before the field has been set.
        /// </summary>
        internal Task<OpInfoAndSyncData?> DownloadSyncAndSnapshots(BlockViewRequest? requestSettings, OpInfoToken opToken)
        {
            lock (lockObj)
            {
                if (this.activeData != null)
                {
                    throw new InvalidOperationException("Already downloading sync streams.");
                }
                
                stopWatch.Reset();
                progressCalculator.Reset();
                progressCalculator.AddDelta(0, 0);

                SyncAndSnapshotDownloadData activeDownload = new SyncAndSnapshotDownloadData(requestSettings, progressCalculator, opToken);

                this.activeData = activeDownload;

                DownloadFilesAsync(opToken);

                return activeDownload.TaskSource.Task;
            }
        }

        /// <summary>
        /// Fire-and-forget: results, failures and cancellation reach the caller only through
        /// activeData.TaskSource, and anything else escaping the loop goes to the
        /// unexpected-exception handler.
        /// </summary>
        private async void DownloadFilesAsync(OpInfoToken opToken)
        {
            try
            {
                // Keeps asking until the first sync data arrives, waiting between tries for a
                // connect or new data; a cancel is caught by the outer handler.
                while (this.sessionSyncData is null)
                {
                    lock (lockObj)
                    {
                        streamsChangedSinceScan = false;
                    }
                    await UpdateSessionSyncDataAsync(opToken);
                    opToken.CheckCancelled();
                    if (this.sessionSyncData is null)
                    {
                        opToken.SetText("Waiting for session data.");
                        await AwaitStreamAvailableAsync(opToken);
                    }
                }

                // Rate timing starts only once sync data exists, so time spent waiting for it is
                // not counted as transfer time.
                stopWatch.Reset();

                while (true)
                {
                    // Captured each pass so the handlers below can still complete this operation's
                    // task after activeData has been cleared.
                    var currentActiveData = this.activeData!;
                    DownloadStreamInfo? nextDownload = null;

                    try
                    {
                        lock (lockObj)
                        {
                            streamsChangedSinceScan = false;
                        }
                        // The scan reads the newest sync data, so streams announced while earlier
                        // ones were downloading are picked up on the next pass.
                        GetSyncNeededDownloads(currentActiveData);

                        // New streams come first; Failed ones are picked only when nothing New
                        // remains.
                        nextDownload = currentActiveData.PendingDownloads.FirstOrDefault(s => s.State == DownloadState.New);

                        if (nextDownload == null)
                        {
                            nextDownload = currentActiveData.PendingDownloads.FirstOrDefault(s => s.State == DownloadState.Failed);
                            if (nextDownload != null)
                            {
                                logger.Warn(string.Format("Retrying failed stream download: {0}", nextDownload));
                            }
                        }

                        if (nextDownload != null)
                        {
                            await DownloadData(nextDownload, activeData!.OpToken);
                        }
                        else
                        {
                            if (activeData!.CriticalMissingStream)
                            {
                                if(activeData.CriticalMissingStream)
                                    logger.Warn("Waiting for missing stream.");
                                // Await the missing data
                                opToken.SetText("Waiting for session data.");

                                // Returns at once if anything changed since the scan; otherwise it
                                // waits for new sync data, a connect or a newly available stream,
                                // and the loop then scans again.
                                await AwaitStreamAvailableAsync(opToken);
                            }
                            else
                            {
                                lock (lockObj)
                                {
                                    // Cleared before the result is published, so the caller can
                                    // start the next operation right away.
                                    activeData = null;

                                    // The view covers every stream gathered in ActiveDownloads,
                                    // whether fetched in this operation or held locally from an
                                    // earlier one.
                                    VirtualSessionData virtualData = new RemoteSessionData(this, currentActiveData.ActiveDownloads.Values);

                                    currentActiveData.TaskSource.SetResult(new OpInfoAndSyncData(sessionSyncData!, virtualData, currentActiveData.SnapshotDownloadStates));
                                }
                                break;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation inside the loop, from the op token or a cancelled waiter,
                        // completes the task as cancelled and ends the loop.
                        lock (lockObj)
                        {
                            activeData = null;
                            currentActiveData.TaskSource.TrySetCanceled();
                        }
                        break;
                    }
                    catch (Exception x)
                    {
                        // Communication errors are logged and the loop scans again; DownloadData
                        // has already reset the stream to New so it is picked up again. Any other
                        // error faults the operation.
                        if (ExceptionManager.IsRemotingException(x))
                        {
                            logger.Warn(string.Format("Failed to download stream {0}", nextDownload != null ? nextDownload.Info.Name : "<unknown>"), x);
                        }
                        else
                        {
                            activeData = null;
                            currentActiveData.TaskSource.SetException(x);
                            break;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Covers a cancel raised while waiting for the first sync data, before the inner
                // handler applies.
                lock (lockObj)
                {
                    var cancelledData = activeData;
                    activeData = null;
                    cancelledData?.TaskSource.TrySetCanceled();
                }
            }
            catch (Exception x)
            {
                // Reached only by errors that were not passed to the operation's task.
                ExceptionManager.UnexpectedException(x);
            }
        }

        /// <summary>
        /// Waits until the next wake-up unless one has happened since the last scan. When the op
        /// token is cancelled, the waiter is removed and cancelled, so the await throws
        /// TaskCanceledException, which callers handle as an OperationCanceledException.
        /// </summary>
        private async Task AwaitStreamAvailableAsync(OpInfoToken opToken)
        {
            TaskCompletionSource<object?>? waiter = null;
            lock (lockObj)
            {
                if (streamsChangedSinceScan)
                    return;

                waiter = new TaskCompletionSource<object?>();

                streamWaiters.Add(waiter);

                opToken.RegisterCancellationCallback(() =>
                {
                    lock (lockObj)
                    {
                        streamWaiters.Remove(waiter);
                    }
                    waiter.TrySetCanceled();
                });
            }
            await waiter.Task;
        }

        /// <summary>
        /// Rebuilds the operation's stream lists from the current sync data and request. Snapshot
        /// deltas and requested full snapshot streams come first, incremental streams are always
        /// included, and full session streams only when nothing critical is missing. Dictionary.Add
        /// throws ArgumentException if a stream id occurs twice among the lists collected.
        /// </summary>
        private void GetSyncNeededDownloads(SyncAndSnapshotDownloadData activeDownload)
        {
            BlockViewRequest? requestSettings = activeDownload.RequestSettings;
            SessionSyncData? currentSyncData = this.sessionSyncData;

            if (currentSyncData != null)
            {
                Dictionary<Guid, SessionStreamInfo> requiredStreams = new Dictionary<Guid, SessionStreamInfo>();
                // Reset each pass so the flag reflects only what this scan finds missing.
                activeDownload.CriticalMissingStream = false;
                activeDownload.ActiveDownloads.Clear();

                SessionSyncStreamsInfo? downloadStreams = currentSyncData.StreamsInfo;

                if (requestSettings != null)
                {
                    if (requestSettings.IncludeSnapshots != null && requestSettings.IncludeSnapshots.Count > 0)
                    {
                        int maxRequestedSnapshot = requestSettings.IncludeSnapshots.Max();
                        IList<SnapshotStreamsInfo>? snapshotStreams = downloadStreams?.SnapshotStreams;
                        if (snapshotStreams == null)
                            snapshotStreams = ArrayUtilities<SnapshotStreamsInfo>.Empty;

                        // With a highest requested snapshot of 0 or less, no snapshot streams are
                        // collected.
                        if (maxRequestedSnapshot > 0)
                        {
                            int syncSnapshot = snapshotStreams.Count > 0 ? snapshotStreams.Max(s => s.SnapshotNo) : 0;
                            // Requests past the last snapshot the server knows are capped and
                            // marked missing: asking for {3, 7} when the server has snapshots up
                            // to 5 fetches deltas up to 5 only and waits for more data.
                            if (syncSnapshot < maxRequestedSnapshot)
                            {
                                activeDownload.CriticalMissingStream = true;
                                maxRequestedSnapshot = syncSnapshot;
                            }

                            foreach (SnapshotStreamsInfo info in snapshotStreams)
                            {
                                SnapshotDownloadState state = GetSnapshotState(info.SnapshotNo);

                                // Delta streams are skipped for snapshots whose deltas are already
                                // recorded globally; the per-operation flag set below does not
                                // affect this test until the result has been applied.
                                if ((state & SnapshotDownloadState.DeltasDownloaded) == 0)
                                {
                                    if (info.SnapshotNo <= maxRequestedSnapshot)
                                    {
                                        foreach (var deltaInfo in info.DeltaStreams)
                                        {
                                            requiredStreams.Add(deltaInfo.Id, deltaInfo);
                                        }

                                        activeDownload.SnapshotDownloadStates[info.SnapshotNo] = SnapshotDownloadState.DeltasDownloaded;
                                    }
                                }
                            }

                            foreach (int snapshotNo in requestSettings!.IncludeSnapshots)
                            {
                                // The empty snapshot number has no streams to fetch.
                                if (snapshotNo == SnapshotHeader.Empty.SnapShotNumber)
                                    continue;

                                if ((GetSnapshotState(snapshotNo) & SnapshotDownloadState.FullDataDownloaded) == 0)
                                {
                                    bool foundInfo = false;
                                    foreach (var snapshotInfo in snapshotStreams)
                                    {
                                        if (snapshotInfo.SnapshotNo == snapshotNo)
                                        {
                                            foundInfo = true;
                                            foreach (var fullInfo in snapshotInfo.FullStreams)
                                            {
                                                requiredStreams.Add(fullInfo.Id, fullInfo);
                                            }
                                        }
                                    }

                                    activeDownload.SnapshotDownloadStates.TryGetValue(snapshotNo, out var stateOfRequested);
                                    activeDownload.SnapshotDownloadStates[snapshotNo] = stateOfRequested | SnapshotDownloadState.FullDataDownloaded;

                                    if (!foundInfo)
                                    {
                                        // Marking the operation critical keeps it waiting for the
                                        // server to announce this snapshot's streams.
                                        logger.Info("No streams found for snapshot " + snapshotNo);
                                        activeDownload.CriticalMissingStream = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (downloadStreams?.IncrementalStreams != null)
                {
                    foreach (IncrementalStreamInfo incrementalInfo in downloadStreams.IncrementalStreams)
                    {
                        foreach (var info in incrementalInfo.IncrementalStreams)
                        {
                            requiredStreams.Add(info.Id, info);
                        }
                    }
                }

                if (!activeDownload.CriticalMissingStream && downloadStreams?.FullStreams != null)
                {
                    foreach (SessionStreamInfo info in downloadStreams.FullStreams)
                    {
                        // Real-time streams are fetched only when the request asks for them;
                        // without request settings they are always left out.
                        if ((requestSettings != null && requestSettings.IncludeRealTime) || !info.IsRealTime)
                        {
                            requiredStreams.Add(info.Id, info);
                        }
                    }
                }

                foreach (SessionStreamInfo info in requiredStreams.Values)
                {
                    // A stream the remote side has not uploaded yet cannot be fetched and makes
                    // the operation wait.
                    if (info.IsAvailable)
                    {
                        DownloadStreamInfo? downloadInfo;
                        if (!knownLocalStreams.TryGetValue(info.Id, out downloadInfo))
                        {
                            logger.Info("New ActiveDownload stream: " + info);
                            downloadInfo = new DownloadStreamInfo(info);
                            knownLocalStreams.Add(info.Id, downloadInfo);
                        }

                        // Not downloaded yet: the stream joins both the view and the transfer set.
                        // The set is a HashSet of the shared records, so rescans do not duplicate
                        // entries.
                        if (downloadInfo.State != DownloadState.Downloaded)
                        {
                            // Add to pending list if needed
                            SessionStreamInfo? activeDownloadInfo;
                            activeDownload.ActiveDownloads.TryGetValue(info.Id, out activeDownloadInfo);

                            if (!object.ReferenceEquals(activeDownloadInfo, info))
                            {
                                logger.Info("Add pending download stream to active downloader: " + info);
                                activeDownload.ActiveDownloads[info.Id] = info;
                                activeDownload.PendingDownloads.Add(downloadInfo);
                            }
                        }
                        else if (downloadInfo.TempStream != null)
                        {
                            SessionStreamInfo? completedInfo;
                            activeDownload.ActiveDownloads.TryGetValue(info.Id, out completedInfo);

                            if (!object.ReferenceEquals(completedInfo, info))
                            {
                                logger.Info("Add already downloaded stream to active downloader: " + info);
                                activeDownload.ActiveDownloads[downloadInfo.Info.Id] = downloadInfo.Info;
                            }
                        }
                    }
                    else
                    {
                        logger.Warn("Missing stream (not yet uploaded by remote session): " + info);
                        activeDownload.CriticalMissingStream = true;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots with no recorded flags count as Empty.
        /// </summary>
        private SnapshotDownloadState GetSnapshotState(int no)
        {
            if (!downloadSnapshotStates.TryGetValue(no, out SnapshotDownloadState state))
            {
                state = SnapshotDownloadState.Empty;
            }
            return state;
        }

        /// <summary>
        /// Transfers one stream into its temp stream through the counting wrapper. On success the
        /// record becomes Downloaded; on any failure the temp stream is dropped and the count
        /// reset, so a later try starts from byte zero.
        /// </summary>
        private async Task DownloadData(DownloadStreamInfo info, OpInfoToken opToken)
        {
            opToken.CheckCancelled();

            var client = this.remoteConnector.DownloadClient;
            if (client == null)
            {
                opToken.SetText("Connecting to download service");
                // Progress is reset after connecting so connect time does not lower the reported
                // rate.
                client = await this.remoteConnector.ConnectAsyncInt(opToken.CancellationToken);
                opToken.SetText("Downloading session data");

                stopWatch.Reset();
                progressCalculator.Reset();
                progressCalculator.AddDelta(0, 0);
            }

            if (client == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            Stream? tempStream = info.TempStream;
            if (tempStream != null)
            {
                // Resume download, set tempStream position to end
                tempStream.Seek(info.Downloaded, SeekOrigin.Begin);
            }
            else
            {
                // Start new download
                tempStream = TempStreamFactory.Create();
                info.TempStream = tempStream;
            }

            try
            {
                try
                {
                    // The wrapper reports progress on activeData, the operation that picked this
                    // stream.
                    Stream tempFileStream = new StreamTempStream(activeData!, info, tempStream, progressCalculator, stopWatch);

                    info.State = DownloadState.Downloading;

                    stopWatch.Start();

                    await client.DownloadStreamAsync(info.Info.Id, tempFileStream, info.Downloaded, opToken)
                        .ConfigureAwait(false);

                    stopWatch.Stop();

                    lock (lockObj)
                    {
                        logger.Info("Stream downloaded: " + info.Info);
                        // Marked under the lock because GetDownloadStream and
                        // SyncDataAndStreamsApplied read the state from other threads.
                        info.State = DownloadState.Downloaded;
                    }
                }
                catch (Exception x)
                {
                    if (tempStream != null)
                        tempStream.Close();
                    lock (lockObj)
                    {
                        info.Downloaded = 0;
                        info.TempStream = null;

                        if (x is OperationCanceledException)
                        {
                            logger.Warn(string.Format("Download stream cancelled '{0}'.",
                                    (object)info.Info), x);

                            // A cancelled transfer goes back to New so a later operation fetches
                            // it again.
                            info.State = DownloadState.New;
                        }
                        else if (ExceptionManager.IsRemotingException(x))
                        {
                            logger.Warn(string.Format("Communication error when downloading session stream '{0}'.",
                                    (object)info.Info), x);

                            // Try again next time
                            info.State = DownloadState.New;
                        }
                        else
                        {
                            // An unexpected error marks the stream Failed and is replaced by a
                            // ProfilerException naming it; the original is logged here.
                            info.State = DownloadState.Failed;

                            // Unexpected exception - log message
                            logger.Error(string.Format("Failed to download session stream '{0}'.",
                                (object)info.Info), x);
                            throw new ProfilerException(string.Format("Failed to download session stream '{0}'.",
                                (object)info.Info.Name));
                        }
                    }
                    // Cancel and communication errors are rethrown unchanged for
                    // DownloadFilesAsync to handle.
                    throw;
                }
            }
            finally
            {
                stopWatch.Stop();
            }
        }

        /// <summary>
        /// Returns the shared temp stream of a completed, not yet applied download, rewound to the
        /// start, or null in every other case.
        /// </summary>
        private Stream? GetDownloadStream(Guid id)
        {
            lock (lockObj)
            {
                knownLocalStreams.TryGetValue(id, out var downloadInfo);
                if (downloadInfo != null && downloadInfo.State == DownloadState.Downloaded && downloadInfo.TempStream != null)
                {
                    downloadInfo.TempStream.Seek(0, SeekOrigin.Begin);
                    return downloadInfo.TempStream;
                }

                return null;
            }
        }


        /// <summary>
        /// Detaches the reconnect handler before disconnecting, so the disconnect does not wake
        /// waiters through Client_Connected.
        /// </summary>
        public void Dispose()
        {
            this.remoteConnector.Connected -= Client_Connected;
            this.remoteConnector.Disconnect();
        }
    }
}
