/*
 * Downloads one session stream from the remote download service into a local temporary stream,
 * resuming after the bytes already received. It also exposes downloaded streams as a read-only
 * StreamProviderBase. DownloadStreamAsync connects on demand and writes through a ProgressStream,
 * which updates the shared rate calculator, stopwatch and the StreamDownload's byte count. It then
 * sets the download's State to Completed, Disconnected or Failed. RemoteSessionStreams looks
 * streams up by name in the list it was given, picks a version by SyncChangeCount, and reads each
 * downloaded stream as a compound file through the owning SessionDownloader.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SessionStorage
{
    internal partial class SessionDownloader : IDisposable
    {
        private async Task DownloadStreamAsync(StreamDownload download, IProgressMonitor progress)
        {
            // Throws at once if the operation is already cancelled.
            progress.CheckCancelled();
            DownloadServiceClient client = this.serviceConnection.Client;
            // A missing client means a new connection. The stopwatch and moving average are reset
            // and seeded with a zero sample at time 0, so rate figures start fresh for that
            // connection.
            if (client == null)
            {
                progress.SetText("Connecting to download service");
                client = await this.serviceConnection.ConnectAsync(progress.CancellationToken);
                progress.SetText("Downloading session data");
                this.downloadStopwatch.Reset();
                this.downloadRate.Reset();
                this.downloadRate.AddDelta(0d, 0d);
            }

            // Covers ConnectAsync returning null.
            if (client == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            Stream dataStream = download.DataStream;
            // A DataStream that was kept holds an earlier attempt. It is positioned at
            // BytesDownloaded, and the same offset is passed to the service, so with 4096 bytes
            // kept, writing continues at 4096.
            if (dataStream != null)
            {
                dataStream.Seek(download.BytesDownloaded, SeekOrigin.Begin);
            }
            else
            {
                dataStream = TempStreams.Create();
                download.DataStream = dataStream;
            }

            try
            {
                try
                {
                    ProgressStream progressStream = new ProgressStream(this.progressNotifier, download, dataStream, this.downloadRate, this.downloadStopwatch);
                    download.State = DownloadState.Downloading;
                    this.downloadStopwatch.Start();
                    // After this await, the continuation may run on a thread-pool thread because
                    // of ConfigureAwait(false); the state change below takes syncRoot.
                    await client.DownloadStreamAsync(download.StreamInfo.Id, progressStream, download.BytesDownloaded, progress).ConfigureAwait(false);
                    this.downloadStopwatch.Stop();
                    lock (this.syncRoot)
                    {
                        download.State = DownloadState.Completed;
                    }
                }
                catch (Exception e)
                {
                    // Any failure discards the partial data. The stream is closed, BytesDownloaded
                    // is reset to 0 and DataStream is cleared, so the next attempt starts from the
                    // beginning instead of resuming.
                    if (dataStream != null)
                    {
                        dataStream.Close();
                    }

                    lock (this.syncRoot)
                    {
                        download.BytesDownloaded = 0L;
                        download.DataStream = null;
                        // A cancellation or a remoting failure marks the stream Disconnected and
                        // rethrows the original exception; any other failure marks it Failed and
                        // throws a ProfilerException naming the stream instead.
                        if (e is OperationCanceledException || ExceptionManager.IsRemotingException(e))
                        {
                            download.State = DownloadState.Disconnected;
                        }
                        else
                        {
                            download.State = DownloadState.Failed;
                            throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", download.StreamInfo.Name));
                        }
                    }
                    throw;
                }
            }
            finally
            {
                // Also stops the stopwatch when an exception escapes, so elapsed time does not
                // keep running after a failure.
                this.downloadStopwatch.Stop();
            }
        }

        /// <summary>
        /// Counts every write for progress. After the bytes reach the wrapped stream, it adds a
        /// sample of elapsed seconds and byte count to the rate calculator, raises BytesDownloaded
        /// and calls Notify.
        /// </summary>
        private sealed class ProgressStream : StreamWrapper
        {
            private readonly ProgressNotifier notifier;
            private readonly StreamDownload download;
            private readonly MovingAverageCalculator rateCalculator;
            private readonly Stopwatch stopwatch;

            internal ProgressStream(ProgressNotifier notifier, StreamDownload download, Stream stream, MovingAverageCalculator rateCalculator, Stopwatch stopwatch)
                : base(stream)
            {
                this.notifier = notifier;
                this.download = download;
                this.rateCalculator = rateCalculator;
                this.stopwatch = stopwatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.BytesDownloaded += count;
                this.notifier.Notify();
            }

            /// <summary>
            /// Counts the bytes when the asynchronous write starts, not when it completes.
            /// </summary>
            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                IAsyncResult result = base.BeginWrite(buffer, offset, count, callback, state);
                this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
                this.download.BytesDownloaded += count;
                this.notifier.Notify();
                return result;
            }

            /// <summary>
            /// Single-byte writes throw NotSupportedException.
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
        /// Read-only view over the stream list reported for a remote session. The same name can
        /// appear more than once, and FindStreamInfo treats such entries as versions.
        /// </summary>
        private class RemoteSessionStreams : StreamProviderBase
        {
            private readonly SessionDownloader owner;
            private readonly ICollection<SessionStreamInfo> streams;

            internal RemoteSessionStreams(SessionDownloader owner, ICollection<SessionStreamInfo> streams)
            {
                this.owner = owner;
                this.streams = streams;
            }

            public override bool IsAvailable
            {
                get { return true; }
            }

            public override bool IsWritable
            {
                get { return false; }
            }

            /// <summary>
            /// Sums the sizes of all entries with the name. Two versions of 100 and 250 bytes
            /// report 350, and an unknown name reports 0 rather than null.
            /// </summary>
            public override long? GetStreamSize(string streamName)
            {
                return this.streams.Sum(s =>
                {
                    if (s.Name != streamName)
                    {
                        return 0L;
                    }
                    return s.StreamSize;
                });
            }

            /// <summary>
            /// Returns the number of entries with the name, which can be more than 1.
            /// </summary>
            public override int GetStreamAvailability(string streamName)
            {
                return this.streams.Count(s => s.Name == streamName);
            }

            /// <summary>
            /// Opens the downloaded data for the chosen entry, reads it as a compound file and
            /// returns the stream of the entry with the same name. It returns null when no entry
            /// matches or when OpenDownloadedStream returns null.
            /// </summary>
            public override Stream OpenStream(string streamName, int version)
            {
                SessionStreamInfo info = FindStreamInfo(streamName, version);
                if (info != null)
                {
                    Stream stream = this.owner.OpenDownloadedStream(info.Id);
                    if (stream != null)
                    {
                        CompoundFile file = CompoundFile.Open(stream);
                        return file.FindEntry(streamName).OpenStream();
                    }
                }
                return null;
            }

            /// <summary>
            /// Works like OpenStream with version -1, except that the entry is copied to a temp
            /// file that is deleted on close and rewound to 0. A failed copy disposes the file and
            /// rethrows.
            /// </summary>
            public override Stream OpenTempStream(string streamName)
            {
                SessionStreamInfo info = FindStreamInfo(streamName, -1);
                if (info != null)
                {
                    Stream stream = this.owner.OpenDownloadedStream(info.Id);
                    if (stream != null)
                    {
                        CompoundFile file = CompoundFile.Open(stream);
                        CompoundFileEntry entry = file.FindEntry(streamName);
                        if (entry != null)
                        {
                            string tempPath = Path.GetTempPath();
                            tempPath += Path.GetRandomFileName();
                            Stream tempStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                            try
                            {
                                entry.ExtractTo(tempStream);
                                tempStream.Seek(0L, SeekOrigin.Begin);
                            }
                            catch
                            {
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
            /// A negative version asks for the only entry with the name, and SingleOrDefault throws
            /// InvalidOperationException when there are several. Otherwise entries are sorted by
            /// SyncChangeCount and the version-th one is taken: counts 5, 2, 9 with version 1 give
            /// the entry with 5, and version 3 gives null.
            /// </summary>
            private SessionStreamInfo FindStreamInfo(string streamName, int version)
            {
                if (version < 0)
                {
                    return this.streams.SingleOrDefault(s => s.Name == streamName);
                }

                IEnumerable<SessionStreamInfo> matchingStreams = this.streams.Where(s => s.Name == streamName);
                return matchingStreams.OrderBy(s => s.SyncChangeCount).ElementAtOrDefault(version);
            }

            /// <summary>
            /// Every member from here on except HasStream throws NotSupportedException.
            /// </summary>
            public override Stream OpenRawStream(string streamName)
            {
                throw new NotSupportedException();
            }

            public override void WriteWithCallback(string streamName, StreamWriteAction callback)
            {
                throw new NotSupportedException();
            }

            public override void OpenWithCallbacks(string streamName, StreamOpenFunc openCallback, StreamCloseAction closeCallback)
            {
                throw new NotSupportedException();
            }

            public override void ReadWithCallback(string streamName, StreamOpenFunc openCallback)
            {
                throw new NotSupportedException();
            }

            public override void StoreStream(string streamName, Stream stream)
            {
                throw new NotSupportedException();
            }

            public override void WriteWithBinaryCallback(string streamName, BinaryWriteAction callback)
            {
                throw new NotSupportedException();
            }

            public override void WriteRawStream(string streamName, Stream rawStream)
            {
                throw new NotSupportedException();
            }

            public override void ClearStreams()
            {
                throw new NotSupportedException();
            }

            public override void DeleteStream(string streamName)
            {
                throw new NotSupportedException();
            }

            public override void RemoveStream(string streamName)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// True when any entry has the name, whatever its version.
            /// </summary>
            public override bool HasStream(string streamName)
            {
                foreach (SessionStreamInfo info in this.streams)
                {
                    if (info.Name == streamName)
                    {
                        return true;
                    }
                }
                return false;
            }

            public override void CopyStreamFrom(StreamProviderBase source, string sourceStreamName, string streamName)
            {
                throw new NotSupportedException();
            }
        }
    }
}
