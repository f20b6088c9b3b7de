/*
 * Downloads a remote stream into a caller-supplied stream and keeps track of downloads still
 * running, so that disposal can shut them down. DownloadStream turns the server's Begin/End
 * download pair into a task and adds the returned stream to the shared list under a lock. It
 * copies that stream into the output, then removes it from the list and disposes it. Dispose takes
 * a snapshot of the list, disposes each tracked stream and then closes the server channel.
 */
using GaltaVan.Profiler.Remote.Services;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Threading;
using System;

namespace GaltaVan.Profiler.Remote.Client
{
    class ClientFileDownloadService : IClientFileDownloadService, IDisposable
    {
        IFileDownloadServiceClient server;


        internal ClientFileDownloadService(IFileDownloadServiceClient server)
        {
            this.server = server;
        }

        List<Stream> streams = new List<Stream>();

        public async Task DownloadStream(Guid streamId, Stream outputStream, long? startOffset, OpInfoToken t)
        {
            // The field is copied to a local so that the End callback still has a proxy to call if
            // Dispose sets the field to null while the download is pending.
            var server = this.server;
            // A null startOffset becomes 0, so the download starts at the beginning of the stream.
            var inputStream = await Task<Stream>.Factory.FromAsync(server.BeginDownloadStream(streamId, startOffset ?? 0, null, null), (r) => server.EndDownloadStream(r)).ConfigureAwait(false);

            lock (streams)
            {
                streams.Add(inputStream);
            }
            try
            {
                await inputStream.CopyToAsync(outputStream, 81920, t.CancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Removal happens in finally, so a stream that fails or is cancelled during the
                // copy is not left in the list for Dispose.
                lock (streams)
                {
                    streams.Remove(inputStream);
                }
                try
                {
                    inputStream.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            Stream[] streamCopy;
            lock (streams)
            {
                // Dispose works on a copy because DownloadStream's finally block removes entries
                // under the same lock while these streams are being disposed.
                streamCopy = streams.ToArray();
            }

            foreach (var stream in streamCopy)
            {
                try
                {
                    stream.Dispose();
                }
                catch (Exception)
                {
                }
            }

            ServiceExtensions.CloseChannelAsync(server);
            server = null;
        }
    }
}
