using System;
using GaltaVan.Diagnostics;

namespace A
{
    /// <summary>
    /// Converts between a process of this machine and the process information that is passed
    /// to and from the development environment.
    /// </summary>
    internal static class VsProcessInfoConverter
    {
        internal static GaltaVan.Profiler.VsIntegration.Serialization.ProcessInfo ToVsProcessInfo(ProcessInfo processInfo)
        {
            return new GaltaVan.Profiler.VsIntegration.Serialization.ProcessInfo
            {
                Pid = processInfo.Id,
                MachineName = Environment.MachineName,
                ProcessName = processInfo.ProcessName,
                Is64Bit = processInfo.Is64Bit,
                IsDotNet = processInfo.IsManaged
            };
        }

        /// <summary>
        /// Opens the process; throws when it can't be opened (it may have exited).
        /// </summary>
        internal static ProcessInfo FromVsProcessInfo(GaltaVan.Profiler.VsIntegration.Serialization.ProcessInfo processInfo)
        {
            return ProcessInfo.FromProcessId(processInfo.Pid);
        }
    }
}
