/*
 * Downloads a session's data into a temporary stream and resumes at the stored offset when an
 * earlier attempt left one. DownloadStreamAsyncImpl connects the client if needed, wraps the temp
 * stream in a ThroughputStream and passes it to the session info's download call. Each write
 * through that wrapper advances the download's offset, feeds the moving average used for
 * throughput and updates progress. On failure the partial data is dropped, and the download's
 * state records whether the cause was cancellation, a remoting error or something else.
 */
using System;
using System.Diagnostics;
using System.IO;
using GaltaVan.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Util;

namespace SessionFiles
{
    internal partial class SessionDownloader : IDisposable
    {
        /// <summary>
        /// The stopwatch and moving average are shared with the downloader and not owned here, so
        /// samples are timed against the downloader's clock.
        /// </summary>
        private sealed class ThroughputStream : StreamWrapper
        {
            private readonly DownloadProgress progress;
            private readonly SessionDownload download;
            private readonly MovingAverageCalculator movingAverage;
            private readonly Stopwatch stopwatch;

            internal ThroughputStream( DownloadProgress progress, SessionDownload download, Stream innerStream, MovingAverageCalculator movingAverage, Stopwatch stopwatch )
                : base( innerStream )
            {
                this.progress = progress;
                this.download = download;
                this.movingAverage = movingAverage;
                this.stopwatch = stopwatch;
            }

            public override void Write( byte[] buffer, int offset, int count )
            {
                // The offset advances only after the inner write returns, so a write that throws
                // is not counted.
                base.Write( buffer, offset, count );
                movingAverage.AddDelta( stopwatch.Elapsed.TotalSeconds, count );
                download.DownloadOffset += count;
                progress.Update();
            }

            public override IAsyncResult BeginWrite( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
            {
                // Bytes are counted when the asynchronous write starts, not when it completes.
                IAsyncResult result = base.BeginWrite( buffer, offset, count, callback, state );
                movingAverage.AddDelta( stopwatch.Elapsed.TotalSeconds, count );
                download.DownloadOffset += count;
                progress.Update();
                return result;
            }

            public override void WriteByte( byte value )
            {
                // Single-byte writes are refused, so no byte can reach the inner stream without
                // being counted.
                throw new NotSupportedException();
            }

            public override long Seek( long offset, SeekOrigin origin )
            {
                return base.Seek( offset, origin );
            }
        }

        public async Task DownloadStreamAsyncImpl( SessionDownload download, ICancellableTask task )
        {
            task.CheckCancelled();

            DownloadSessionInfo sessionInfo = client.SessionInfo;
            if( sessionInfo == null )
            {
                task.SetText( "Connecting to download service" );
                // Throughput timing restarts only on a new connection; a download resumed on an
                // existing connection keeps the earlier samples.
                sessionInfo = await client.ConnectAsync( task.CancellationToken );

                task.SetText( "Downloading session data" );
                downloadStopwatch.Reset();
                downloadMovingAverage.Reset();
                downloadMovingAverage.AddDelta( 0, 0 );
            }

            if( sessionInfo == null )
            {
                // Reached when ConnectAsync also returned no session info.
                throw new InvalidOperationException( "Not connected." );
            }

            Stream innerDownloadStream = download.TempStream;
            if( innerDownloadStream != null )
            {
                // previous download has been cancelled, seek to the current stream position.
                innerDownloadStream.Seek( download.DownloadOffset, SeekOrigin.Begin );
            }
            else
            {
                innerDownloadStream = StreamFactory.CreateTempStream();
                // Download has just started.
                download.TempStream = innerDownloadStream;
            }

            try
            {
                try
                {
                    // download.DownloadOffset is both the start offset passed to
                    // DownloadSessionAsync and the count that ThroughputStream keeps raising, so
                    // after a cancelled attempt the next call continues from the last byte
                    // written.
                    var orgData = new ThroughputStream( progress, download, innerDownloadStream, downloadMovingAverage, downloadStopwatch );
                    download.State = DownloadState.Downloading;
                    downloadStopwatch.Start();
                    await sessionInfo.DownloadSessionAsync( download.Session.Id, orgData, download.DownloadOffset, task ).ConfigureAwait(false);
                    downloadStopwatch.Stop();
                    // The final state is set under syncRoot, the same lock the failure path takes.
                    lock( syncRoot )
                    {
                        download.State = DownloadState.Downloaded;
                    }

                }
                catch( Exception ex )
                {
                    // Any failure discards the partial data: the temp stream is closed, and the
                    // offset and stream are cleared under syncRoot, so the next attempt creates a
                    // fresh temp stream and starts from zero.
                    if( innerDownloadStream != null )
                        innerDownloadStream.Close();

                    bool releaseLock = false;
                    try
                    {
                        // The ref-flag form of Monitor.Enter lets the finally block release the
                        // lock only if it was actually taken.
                        Monitor.Enter( syncRoot, ref releaseLock );

                        // Recover
                        download.DownloadOffset = 0;
                        download.TempStream = null;

                        if (ex is OperationCanceledException || ExceptionManager.IsRemotingException(ex))
                        {
                            download.State = DownloadState.CallException;
                            // Rethrow and let the caller catch specific exceptions
                            throw;
                        }
                        else
                        {
                            // Some custom exception occured
                            download.State = DownloadState.DownloadException;
                            // Any other failure is reported as a ProfilerException naming the
                            // session.
                            throw new ProfilerException( String.Format( "Failed to download session stream '{0}'.", download.Session.Name ) );
                        }
                    }
                    finally
                    {
                        if( releaseLock )
                        {
                            Monitor.Exit( syncRoot );
                        }
                    }
                }
            }
            finally
            {
                // Stopping here covers every path, including rethrows, so the gap before a retry
                // is not counted as download time.
                downloadStopwatch.Stop();
            }

        }
    }
}
