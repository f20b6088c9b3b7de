namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// The out-of-process profiler server as its services see it: the host's window service,
    /// the windows it shows, and its start and end.
    /// </summary>
    internal interface IOutOfProcServiceProvider
    {
        IOutOfProcWindowHostService OutOfProcWindowHostService { get; }

        IWindowManager WindowManager { get; }

        /// <summary>
        /// Sets the id of the host process; the server ends when that process exits.
        /// </summary>
        void SetInitProcessId(int profiledProcessId);

        /// <summary>
        /// Initializes the profiler (and its licence) before the host uses it; false when that
        /// fails.
        /// </summary>
        bool InitializeProfilerService();

        void SetMainThreadBlocked();

        /// <summary>
        /// Stops the services and ends the server, without blocking the caller.
        /// </summary>
        void RequestShutdown();
    }
}
