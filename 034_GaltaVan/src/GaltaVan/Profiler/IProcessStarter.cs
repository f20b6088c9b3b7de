namespace GaltaVan.Profiler
{
    using System.Collections.Specialized;
    using System.Diagnostics;

    using GaltaVan.Diagnostics;

    /// <summary>
    /// Interface used to communicate with the host process starter service.
    /// </summary>
    public interface IProcessStarter
    {
        /// <summary>
        /// Starts a new process.
        /// </summary>
        ProcessInfo StartProcess(ProcessStartInfo startInfo,
            GaltaVan.Diagnostics.ProcessType processType, ProcessInitializer processInitializer);

        /// <summary>
        /// Attaches the profiler to an existing process.
        /// </summary>
        ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType);

        /// <summary>
        /// Launches a Windows Store application.
        /// </summary>
        ProcessInfo LaunchAppPackage(WinStoreApp app, StringDictionary environment, ProcessInitializer processInitializer);

        /// <summary>
        /// Whether an outside application is allowed to perform declarative assertions.
        /// </summary>
        bool AllowDeclarativeAssertions { get; }

        /// <summary>
        /// Paired with EndCollectSnapshot around the collection of a snapshot from the given
        /// session.
        /// </summary>
        void BeginCollectSnapshot(ActiveSession session);

        /// <summary>
        /// Ends the snapshot collection started by BeginCollectSnapshot.
        /// </summary>
        void EndCollectSnapshot();

        /// <summary>
        /// Called when a profiling session is connected.
        /// </summary>
        /// <param name="profiledProcess">The profiled process.</param>
        void SessionConnected(ProcessInfo profiledProcess, long debuggerExchangeEntryPoint = 0);

        /// <summary>
        /// Called when a profiling session is disconnected.
        /// </summary>
        /// <param name="profiledProcess">The profiled process.</param>
        void SessionDisconnected(ProcessInfo profiledProcess);
    }
}
