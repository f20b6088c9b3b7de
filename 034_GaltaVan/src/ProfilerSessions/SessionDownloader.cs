/*
 * Downloads one session's data into a temporary file and measures the transfer speed on the way.
 * DownloadSessionDataAsync connects when no connection exists, reuses or creates the record's temp
 * file and wraps it in MeasuredWriteStream. After every buffer write, that stream feeds the byte
 * count and the elapsed stopwatch time into the shared moving average, grows the record's
 * DownloadedBytes and raises a progress event. The stopwatch and the average live in the
 * downloader's fields, so they span every download since the last fresh connection. The record's
 * DownloadState moves to Downloading, then to Downloaded, Cancelled or Failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Profiler;
using GaltaVan.Util;

namespace ProfilerSessions
{
    internal partial class SessionDownloader : IDisposable
    {
        #region Nested Types

        /// <summary>
        /// Helper stream class used to calculate the download speed.
        /// </summary>
        private sealed class MeasuredWriteStream : WrappedStream
        {
            #region Construction

            internal MeasuredWriteStream(ProgressReporter progressReporter, SessionRecord record, Stream inner, MovingAverageCalculator averageCalculator, System.Diagnostics.Stopwatch stopwatch)
                : base(inner)
            {
                this.progressReporter = progressReporter;
                this.record = record;
                this.averageCalculator = averageCalculator;
                this.stopwatch = stopwatch;
            }

            #endregion

            #region Methods

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);

                // The sample is taken after the inner write returns, pairing the total elapsed
                // seconds with this write's byte count.
                this.averageCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.record.DownloadedBytes += count;
                this.progressReporter.FireDownloadProgressChanged();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                // Bytes are counted as soon as the asynchronous write is started, not when it
                // completes.
                IAsyncResult result = base.BeginWrite(buffer, offset, count, callback, state);

                this.averageCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.record.DownloadedBytes += count;
                this.progressReporter.FireDownloadProgressChanged();

                return result;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are refused, so they never pass through uncounted.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }

            #endregion

            #region Fields

            private readonly ProgressReporter progressReporter;

            private readonly SessionRecord record;

            private readonly MovingAverageCalculator averageCalculator;
            private readonly System.Diagnostics.Stopwatch stopwatch;
            #endregion
        }

        #endregion

        #region Methods

        private async Task DownloadSessionDataAsync(SessionRecord record, IProgressMonitor progress)
        {
            progress.CheckCancelled();
            ServiceConnection connection = this.serviceClient.Connection;
            if (connection == null)
            {
                progress.SetText("Connecting to download service");
                connection = await this.serviceClient.ConnectAsync(progress.CancellationToken);
                progress.SetText("Downloading session data");
                this.stopwatch.Reset();
                this.averageCalculator.Reset();
                // The average restarts from a zero-byte sample at zero seconds, matching the
                // freshly reset stopwatch.
                this.averageCalculator.AddDelta(0.0, 0.0);
            }

            // Covers a null result from ConnectAsync as well as a connection that was never made.
            if (connection == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            // A temp file kept on the record resumes the download: the file is positioned at
            // DownloadedBytes, which is also sent as the start offset. Example: with 4096 bytes
            // already held, writing continues at byte 4096 and the service is asked for data from
            // 4096 on.
            Stream tempFile = record.TempFile;
            if (tempFile != null)
            {
                tempFile.Seek(record.DownloadedBytes, SeekOrigin.Begin);
            }
            else
            {
                // Otherwise a new temp file is made and kept on the record, so a later call can
                // resume into it.
                tempFile = TempFileFactory.CreateTempFile();
                record.TempFile = tempFile;
            }

            try
            {
                try
                {
                    var downloadStream = new MeasuredWriteStream(this.progressReporter, record, tempFile, this.averageCalculator, this.stopwatch);
                    record.DownloadState = DownloadState.Downloading;
                    // The stopwatch runs only during the transfer. Start resumes rather than
                    // resets, so elapsed time adds up across calls until the next fresh
                    // connection.
                    this.stopwatch.Start();
                    await connection.GetSessionDataStreamAsync(record.Session.Id, downloadStream, new long?(record.DownloadedBytes), progress).ConfigureAwait(false);
                    this.stopwatch.Stop();
                    // The awaited call above uses ConfigureAwait(false), so this state change may
                    // run on a thread-pool thread; it is made under streamSyncObject.
                    lock (this.streamSyncObject)
                    {
                        record.DownloadState = DownloadState.Downloaded;
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the partial file is closed and the record's byte count and
                    // temp file are cleared, so the next attempt starts from zero in a new file.
                    if (tempFile != null)
                    {
                        tempFile.Close();
                    }

                    lock (this.streamSyncObject)
                    {
                        record.DownloadedBytes = 0L;
                        record.TempFile = null;
                        // Cancellations and remoting exceptions mark the download cancelled and
                        // are rethrown as they are. Any other exception marks it failed and is
                        // replaced by a ProfilerException that names the session.
                        if (ex is OperationCanceledException || ExceptionManager.IsRemotingException(ex))
                        {
                            record.DownloadState = DownloadState.Cancelled;
                        }
                        else
                        {
                            record.DownloadState = DownloadState.Failed;
                            throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", record.Session.Name));
                        }
                    }

                    throw;
                }
            }
            finally
            {
                // Stops the stopwatch on every exit path, including exceptions that the catch
                // rethrows.
                this.stopwatch.Stop();
            }
        }

        #endregion
    }
}
