using System.Collections.Generic;
using System.Diagnostics;

using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Lets a host take over starting, launching or attaching a profiled process. Each method
    /// returns the info of the process it handled.
    /// </summary>
    public interface ICustomProcessStarter
    {
        /// <summary>
        /// Attaches to an already running process described by procInfo.
        /// </summary>
        ProcessInfo AttachProcess(ProcessInfo procInfo, GaltaVan.Diagnostics.ProcessType processType);

        bool AllowDeclarativeAssertions { get; }

        /// <summary>
        /// Launches a packaged app with the given environment. processInitializer receives the new
        /// process's info.
        /// </summary>
        ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string,string> environment, ProcessInitializer processInitializer);

        /// <summary>
        /// Starts a process from startInfo. processInitializer receives the new process's info.
        /// </summary>
        ProcessInfo StartProcess(ProcessStartInfo startInfo, GaltaVan.Diagnostics.ProcessType processType, ProcessInitializer processInitializer);

        /// <summary>
        /// Called before a snapshot of the process is collected; the host lets the process run
        /// (e.g. one that its debugger holds) until EndCollectSnapshot.
        /// </summary>
        void BeginCollectSnapshot(int processId);

        void EndCollectSnapshot();
    }
}
