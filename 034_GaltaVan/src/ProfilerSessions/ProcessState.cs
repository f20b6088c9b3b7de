namespace ProfilerSessions
{
    /// <summary>
    /// How far the start of a process of a running session has come.
    /// </summary>
    internal enum ProcessState
    {
        /// <summary>
        /// The process is being started; its id is not known yet.
        /// </summary>
        Starting,

        /// <summary>
        /// The process has been started (or attached to, or the start needed no process).
        /// </summary>
        Started,

        /// <summary>
        /// The start failed.
        /// </summary>
        Failed
    }
}
