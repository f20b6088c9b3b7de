/*
 * Attaches a profiler to a running process by trying the diagnostics IPC client first and, if
 * anything in that attempt throws, falling back to NativeProfilerAttacher. The first path returns
 * 0 on success, and the fallback's own result is returned otherwise.
 */
using Microsoft.Diagnostics.NETCore.Client;
using GaltaVan.Diagnostics;
using System;
using System.IO;

namespace A
{
    static class NetCoreProfilerAttach
    {
        static readonly ILogger Log = LoggerManager.GetLogger("A.NS");

        /// <summary>
        /// The first attach attempt always waits this long; the caller's timeout argument reaches
        /// only the fallback.
        /// </summary>
        internal const int AttachTimeoutMs = 60000;

        internal static int AttachProfiler(int processId, int timeout, string channelName, bool flag, Guid profilerClsid, string profilerPath, string options)
        {
            try
            {
                byte[] clientData;
                MemoryStream stream = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Client data is the channel name, then the options, each null-terminated
                    // UTF-16; null options yield only a terminator.
                    writer.WriteNullTerminatedUnicode(channelName);
                    writer.WriteNullTerminatedUnicode(options ?? "");
                    clientData = stream.ToArray();
                }

                DiagnosticsClient client = new DiagnosticsClient(processId);
                client.AttachProfiler(TimeSpan.FromMilliseconds(NetCoreProfilerAttach.AttachTimeoutMs), profilerClsid, profilerPath, clientData);
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout, is logged and falls through to NativeProfilerAttacher instead of
                // propagating.
                Log.Warn("Failed to attach using DiagnosticsClient.", ex);
            }

            // The attacher is disposed as soon as Attach returns.
            using (NativeProfilerAttacher attacher = new NativeProfilerAttacher(flag, false))
            {
                return attacher.Attach(processId, timeout, ref profilerClsid, profilerPath, channelName, options);
            }
        }
    }
}
