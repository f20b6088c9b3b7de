/*
 * Downloads one session's data from a remote service into an item's output stream, resuming at the
 * byte count the item already holds. The output stream is wrapped in ProgressTrackingStream, which
 * counts each written block into the item, a shared moving average and the notifier. The shared
 * stopwatch and average are reset only when a new connection is made.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Util;

namespace FileStorage
{
    internal partial class SessionDownloader : IDisposable
    {
        private async Task StartDownloadNetSessionAsync(DownloadItem item, ProgressContext progress)
        {
            progress.CheckCancelled();

            SessionDescriptor profilerService = this.serviceConnection.Service;
            if (profilerService == null)
            {
                // A fresh connection restarts the stopwatch and seeds the average with a (0
                // seconds, 0 bytes) sample, so later deltas from ProgressTrackingStream are
                // measured from this point.
                progress.SetText("Connecting to download service");
                profilerService = await this.serviceConnection.ConnectAsync(progress.CancellationToken);

                progress.SetText("Downloading session data");
                downloadStopwatch.Reset();
                DataReceivedAverageCalculator.Reset();
                DataReceivedAverageCalculator.AddDelta(0, 0);
            }

            // Covers both a missing cached service and a connect attempt that returned null.
            if (profilerService == null)
                throw new InvalidOperationException("Not connected.");

            Stream outputStream = item.OutputStream;
            if (outputStream != null)
            {
                // A stream kept from an earlier attempt is positioned just past the bytes already
                // received, so new data is written after them.
                outputStream.Seek(item.TotalBytesReceived, SeekOrigin.Begin);
            }
            else
            {
                // This is either the first attempt or one after a failure cleared the stream. The
                // temporary stream is stored on the item so a later retry can reuse it.
                outputStream = ServiceFactory.CreateTempStream();
                item.OutputStream = outputStream;
            }

            try
            {
                try
                {
                    // Every write through this wrapper updates the item's byte count and the
                    // shared rate sample while the service call runs.
                    ProgressTrackingStream downloadData = new ProgressTrackingStream(notifier, item, outputStream, DataReceivedAverageCalculator, downloadStopwatch);
                    item.State = DownloadState.Downloading;

                    downloadStopwatch.Start();
                    // The same received-byte count used for the seek above is passed to the
                    // service with the session id.
                    await profilerService.DownloadSessionDataAsync(item.Session.Id, downloadData, item.TotalBytesReceived, progress).ConfigureAwait(false);
                    downloadStopwatch.Stop();

                    lock (downloadStateLock)
                        item.State = DownloadState.Downloaded;
                }
                catch (Exception x)
                {
                    // The partial stream is discarded and the count reset, so the next attempt
                    // starts from the beginning.
                    if (outputStream != null)
                        outputStream.Close();

                    lock (downloadStateLock)
                    {
                        item.TotalBytesReceived = 0;
                        item.OutputStream = null;
                        // Cancellations and remoting failures leave the item NotDownloaded and
                        // rethrow the original exception so it can be retried. Any other failure
                        // marks the item Error and throws a ProfilerException, which replaces the
                        // original exception.
                        if (x is OperationCanceledException || ExceptionManager.IsRemotingException(x))
                        {
                            item.State = DownloadState.NotDownloaded;
                        }
                        else
                        {
                            item.State = DownloadState.Error;
                            throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", item.Session.Name));
                        }
                    }
                    throw;
                }
            }
            finally
            {
                // Also stops the stopwatch when an exception skips the Stop call after the
                // download.
                downloadStopwatch.Stop();
            }
        }

        private sealed class ProgressTrackingStream : StreamWrapper
        {
            internal ProgressTrackingStream(DownloadNotifier notifier, DownloadItem item, Stream stream, MovingAverageCalculator dataReceivedCalculator, Stopwatch stopwatch)
                : base(stream)
            {
                this.notifier = notifier;
                this.item = item;
                this.dataReceivedCalculator = dataReceivedCalculator;
                this.stopwatch = stopwatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);

                // Pairs the shared stopwatch's elapsed seconds with this block's size; for
                // example, 8192 bytes at 2.5 s adds (2.5, 8192).
                dataReceivedCalculator.AddDelta(stopwatch.Elapsed.TotalSeconds, count);

                item.TotalBytesReceived += count;
                notifier.NotifyRemotingDownloading();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                // Bytes are counted when the write is started, not when EndWrite completes it.
                IAsyncResult ar = base.BeginWrite(buffer, offset, count, callback, state);
                dataReceivedCalculator.AddDelta(stopwatch.Elapsed.TotalSeconds, count);
                item.TotalBytesReceived += count;

                notifier.NotifyRemotingDownloading();

                return ar;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are refused, so all data passes through Write or BeginWrite,
                // where it is counted.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }

            DownloadNotifier notifier;
            DownloadItem item;
            MovingAverageCalculator dataReceivedCalculator;
            Stopwatch stopwatch;
        }
    }
}
