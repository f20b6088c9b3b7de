using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Copies of remote (WCF) streams into local ones, which can be cancelled between the reads.
    /// </summary>
    internal static class StreamHelper
    {
        /// <summary>
        /// 81920 bytes matches the default of Stream.CopyTo and stays below the 85000-byte
        /// large-object-heap threshold.
        /// </summary>
        private const int DefaultBufferSize = 81920;

        internal static async Task CopyAsync(Stream source, Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            // bufferSize must be positive. A zero size makes the first read return 0, so nothing
            // is copied, and a negative size throws.
            var buffer = new byte[bufferSize];
            int read;
            // The token is passed to every read and write, so cancellation takes effect between
            // chunks. A read of 0 means end of stream.
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
            }
        }

        internal static Task CopyToAsync(Stream source, Stream destination, OpInfoToken opInfo)
        {
            return CopyAsync(source, destination, DefaultBufferSize, opInfo.CancellationToken);
        }
    }
}
