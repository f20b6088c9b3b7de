using System;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Downloads a stream of the remote agent (a session file) into a local stream.
    /// </summary>
    public interface IClientFileDownloadService
    {
        /// <summary>
        /// Copies the remote stream, from <paramref name="startOffset"/> (0 when null), into
        /// <paramref name="outputStream"/>.
        /// </summary>
        Task DownloadStream(Guid streamId, Stream outputStream, long? startOffset, OpInfoToken t);
    }
}
