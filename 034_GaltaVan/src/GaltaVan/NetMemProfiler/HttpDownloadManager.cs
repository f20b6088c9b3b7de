/*
 * Copies remote streams from the file download service into local streams, and disposes any copies
 * still running when the manager is disposed. Each open remote stream stays in a lock-guarded list
 * while it is copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    class HttpDownloadManager : DownloadManagerBase, IDisposable
    {
        Profiler.Remote.Services.IFileDownloadServiceClient client;
        List<Stream> streams = new List<Stream>();

        internal HttpDownloadManager( Profiler.Remote.Services.IFileDownloadServiceClient client )
        {
            this.client = client;
        }

        #region IDownloadManagerService_v10 Members

        public async Task DownloadStreamAsync( Guid streamId, Stream file, long? offset, OpInfoToken opInfoToken )
        {
            Stream stream = null;

            try
            {
                // A null offset is sent as 0, so the download starts from the beginning.
                stream = await Task<Stream>.Factory.FromAsync(
                    this.client.BeginDownloadStream( streamId, offset.GetValueOrDefault(), null, null ), this.client.EndDownloadStream ).ConfigureAwait( false );
                // Listed only while the copy runs, so Dispose on another thread can dispose it
                // mid-copy.
                lock (streams)
                {
                    streams.Add( stream );
                }
                await CopyToAsync( stream, file, opInfoToken.CancellationToken ).ConfigureAwait( false );
            }
            finally
            {
                // Null when opening the remote stream failed, in which case nothing was added to
                // the list.
                if (stream != null)
                {
                    lock (streams)
                    {
                        streams.Remove( stream );
                    }
                    try
                    {
                        stream.Dispose();
                    }
                    catch ( Exception )
                    {
                    }
                }
            }
        }

        #endregion

        public void Dispose()
        {
            Stream[] streamArr;
            lock (streams)
            {
                // Copied under the lock so disposal runs outside it; the finally block above takes
                // the same lock to remove each stream.
                streamArr = streams.ToArray();
            }

            foreach (var s in streamArr)
            {
                try
                {
                    s.Dispose();
                }
                catch (Exception )
                {
                }
            }

            ClientHelper.SafeClose( this.client );
            this.client = null;
        }
    }
}
