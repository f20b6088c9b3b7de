/*
 * Processes a data stream for one profiler id asynchronously; lineIndex is nullable, so it may be
 * absent.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace A
{
    internal interface IRemoteDataProcessor
    {
        Task ProcessAsync(Guid profilerId, Stream stream, long? lineIndex, OpInfoToken token);
    }
}
