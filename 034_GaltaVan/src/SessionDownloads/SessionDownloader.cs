/*
 * Downloads a session stream into a local stream, resuming after the bytes already recorded and
 * reporting progress as bytes arrive. When no session is current, DownloadStreamAsync connects
 * first and resets the shared stopwatch and transfer-rate calculator. It then wraps the target
 * stream in a ProgressStream and hands that to the session's download call. Each counted write
 * through ProgressStream adds a rate sample, raises the download's DownloadedBytes and notifies
 * the tracker, so resuming and rate reporting depend on those writes. On failure the partial data
 * is dropped and the state records the kind of error; state changes after the transfer are made
 * under syncRoot.
 */
namespace SessionDownloads
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    using GaltaVan.Util;

    /// <summary>
    ///   Downloads session streams from the download service.
    /// </summary>
    internal partial class SessionDownloader : IDisposable
    {
        private async Task DownloadStreamAsync(StreamDownload download, ProgressMonitor progress)
        {
            progress.CheckCancelled();
            SessionData session = this.downloadService.CurrentSession;
            if (session == null)
            {
                progress.SetText("Connecting to download service");
                session = await this.downloadService.ConnectAsync(progress.CancellationToken);
                progress.SetText("Downloading session data");
                this.downloadStopwatch.Reset();
                this.transferRate.Reset();
                // Seeds the calculator with a zero-byte sample at time zero, giving the rate a
                // starting point once the stopwatch runs.
                this.transferRate.AddDelta(0d, 0d);
            }

            // Covers the case where connecting produced no session.
            if (session == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            Stream stream = download.Stream;
            if (stream != null)
            {
                // Resumes an earlier attempt by moving the existing stream past the bytes already
                // received. The same count is passed to the session as the offset where the
                // transfer starts.
                _ = stream.Seek(download.DownloadedBytes, SeekOrigin.Begin);
            }
            else
            {
                // With no stream yet, a new one is created and stored on the download so a later
                // attempt can resume into it.
                stream = StreamFactory.CreateStream();
                download.Stream = stream;
            }

            try
            {
                try
                {
                    // Writes go through this wrapper so each chunk updates DownloadedBytes and the
                    // transfer rate while the session writes.
                    var progressStream = new ProgressStream(this.progressTracker, download, stream, this.transferRate, this.downloadStopwatch);
                    download.State = DownloadState.Downloading;
                    this.downloadStopwatch.Start();
                    await session.DownloadStreamAsync(download.Info.Id, progressStream, download.DownloadedBytes, progress).ConfigureAwait(false);
                    this.downloadStopwatch.Stop();

                    lock (this.syncRoot)
                    {
                        this.log.Info("Stream downloaded: " + download.Info);
                        download.State = DownloadState.Downloaded;
                    }
                }
                catch (Exception e)
                {
                    if (stream != null)
                    {
                        // Partial data is discarded. The stream is closed, and the count and
                        // reference are cleared below, so the next attempt starts from zero with a
                        // new stream.
                        stream.Close();
                    }

                    lock (this.syncRoot)
                    {
                        download.DownloadedBytes = 0;
                        download.Stream = null;
                        // A cancellation leaves the state CommunicationError, and remoting errors
                        // are also logged as warnings; both are rethrown unchanged. Other errors
                        // set Failed and surface as a ProfilerException that carries only the
                        // stream name.
                        if (e is OperationCanceledException)
                        {
                            download.State = DownloadState.CommunicationError;
                        }
                        else if (ExceptionManager.IsRemotingException(e))
                        {
                            this.log.Warn(string.Format("Communication error when downloading session stream '{0}'.", download.Info), e);
                            download.State = DownloadState.CommunicationError;
                        }
                        else
                        {
                            download.State = DownloadState.Failed;
                            this.log.Error(string.Format("Failed to download session stream '{0}'.", download.Info), e);
                            throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", download.Info.Name));
                        }
                    }

                    throw;
                }
            }
            finally
            {
                // Stops timing on the failure path as well, so the shared stopwatch does not keep
                // running between attempts.
                this.downloadStopwatch.Stop();
            }
        }

        /// <summary>
        ///   A stream that records the transfer rate and the downloaded
        ///   byte count of the data written to it.
        /// </summary>
        private sealed class ProgressStream : ForwardingStream
        {
            private readonly ProgressTracker tracker;
            private readonly StreamDownload download;
            private readonly MovingAverageCalculator rateCalculator;
            private readonly Stopwatch stopwatch;

            internal ProgressStream(
                ProgressTracker tracker,
                StreamDownload download,
                Stream stream,
                MovingAverageCalculator rateCalculator,
                Stopwatch stopwatch)
                : base(stream)
            {
                this.tracker = tracker;
                this.download = download;
                this.rateCalculator = rateCalculator;
                this.stopwatch = stopwatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                // Each sample pairs the elapsed seconds of the shared stopwatch with the chunk
                // size in bytes. For example, a 4096-byte write at 2.5 s adds (2.5, 4096).
                this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.DownloadedBytes += count;
                this.tracker.NotifyProgress();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                // Bytes are counted as soon as the asynchronous write starts, not when it
                // completes.
                IAsyncResult result = base.BeginWrite(buffer, offset, count, callback, state);
                this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.DownloadedBytes += count;
                this.tracker.NotifyProgress();
                return result;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are refused; only Write and BeginWrite update the progress
                // counters.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                // Passes seeks straight to the wrapped stream without changing DownloadedBytes.
                return base.Seek(offset, origin);
            }
        }
    }
}
