using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// How the profiler process was started, as given by its command line (see Args).
    /// </summary>
    [Flags]
    internal enum ArgFlags
    {
        None = 0,
        /// <summary>/outofproc: the profiler serves an IDE over an out-of-process channel.</summary>
        OutOfProcServer = 1,
        /// <summary>/remoteagent: the process is the launch point of the client-facing service.</summary>
        ServiceProcess = 2,
        /// <summary>/pgo: walks the profiler's API after start, to collect optimization samples.</summary>
        ApiSamples = 4,
    }
}
