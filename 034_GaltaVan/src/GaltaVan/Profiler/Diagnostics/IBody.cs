using System;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Diagnostics
{
    /// <summary>
    /// Writes a document's body, keyed by its GUID, into a caller-supplied stream. The build
    /// counter is nullable and has no parameter documentation, so callers may omit it.
    /// </summary>
    interface IBody
    {
        /// <summary>
        /// Asynchronously create the body to the specified <see cref="Stream"/>.
        /// </summary>
        /// <param name="documentGuid">The items associated GUID.</param>
        /// <param name="stream">The stream that receives the data.</param>
        /// <param name="operationToken">The operation token that controls the operation</param>
        /// <returns>A task that can be used to control the asynchronous operation</returns>
        Task CreateAsync(Guid documentGuid, Stream stream, long? buildCounter, OpInfoToken operationToken);
    }
}
