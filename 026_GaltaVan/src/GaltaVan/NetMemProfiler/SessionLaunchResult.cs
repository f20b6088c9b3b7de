namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The outcome of launching what the command line asks for.
    /// </summary>
    public enum SessionLaunchResult
    {
        /// <summary>The command line names nothing to open or profile.</summary>
        None,
        /// <summary>A session was started, or a session file is to be opened.</summary>
        Success,
        /// <summary>The launch failed; the user interface goes on.</summary>
        Failed,
        /// <summary>Nothing was launched and the profiler is to exit.</summary>
        Aborted,
    }
}
