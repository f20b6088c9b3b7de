namespace ProfilerSessions
{
    /// <summary>
    /// Takes the agent of a process that connected to the connector pipe: the session of the
    /// process, or null when the process is not profiled.
    /// </summary>
    internal delegate ProcessSession ConnectionHandler(ProcessStartRequest request, int processId);
}
