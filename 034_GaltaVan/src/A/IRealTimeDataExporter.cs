/*
 * Contract for asynchronously writing one session's real-time data into a stream, with an optional
 * maximum length and an operation token.
 */
using GaltaVan.Threading;
using System;
using System.IO;
using System.Threading.Tasks;

namespace A
{
    internal interface IRealTimeDataExporter
    {
        System.Threading.Tasks.Task ExportAsync(System.Guid sessionId, System.IO.Stream stream, System.Nullable<long> maxLength, GaltaVan.Threading.OpInfoToken opInfo);
    }
}
