namespace ProfilerSessions
{
    /// <summary>
    /// The messages between a running session and the agent in a profiled process, over the
    /// process's connection to the session's connector pipe (AgentChannel). The agent begins with
    /// Connect and is answered Accepted or Refused. Then the session sends requests, each answered
    /// in order with Ok, Error or the data asked for; the agent also reports on its own (the events).
    /// </summary>
    internal enum AgentMessage : byte
    {
        /// <summary>
        /// Agent: its ProcessStartRequest and the process id.
        /// </summary>
        Connect = 1,

        /// <summary>
        /// Session: the process is profiled; whether the session collects allocation call stacks (bool).
        /// </summary>
        Accepted = 2,
        Refused = 3,

        /// <summary>
        /// Session: collect a snapshot (the SnapshotCollection as an int, the snapshot number);
        /// answered with SnapshotData.
        /// </summary>
        CollectSnapshot = 10,

        /// <summary>
        /// Session: track the peak memory (bool) from a threshold in bytes (long, 0 for none).
        /// </summary>
        SetPeakMemoryThreshold = 12,

        /// <summary>
        /// Session: the data of the peak snapshot that the agent holds back; answered with SnapshotData.
        /// </summary>
        CollectPeakSnapshot = 13,

        /// <summary>
        /// Session: forget the peak (and its snapshot); the next peak is measured from now.
        /// </summary>
        ResetPeak = 14,

        /// <summary>
        /// Session: leaks may be reported again (after LeaksDetected).
        /// </summary>
        ResumeLeakReports = 15,

        /// <summary>
        /// Session: the snapshot that the agent asked for (CollectSnapshotRequested) is collected.
        /// </summary>
        EndCollectInstances = 16,

        /// <summary>
        /// Session: profiling ends; with true, the process is ended too.
        /// </summary>
        Stop = 17,

        /// <summary>
        /// Session: track the native resources (handles, unmanaged memory) of the process.
        /// </summary>
        TrackResources = 18,

        /// <summary>
        /// Session: the real-time data of the process after the reports it holds (int), with a new
        /// report at the time given (double, seconds since the session started); answered with
        /// RealTimeData.
        /// </summary>
        GetRealTimeData = 19,

        Ok = 30,

        /// <summary>
        /// Agent: the request failed (a message).
        /// </summary>
        Error = 31,

        /// <summary>
        /// Agent: the streams of a snapshot, each as its entry name and bytes, in the layout of our
        /// session files (SessionFileWriter).
        /// </summary>
        SnapshotData = 32,

        /// <summary>
        /// Agent: the increment of the process's real-time data, in the layout that remote
        /// sessions read (ProcessRealTimeData.ReadIncrement).
        /// </summary>
        RealTimeData = 33,

        /// <summary>
        /// Agent event: the memory in use passed the peak (bytes); a peak snapshot is held back.
        /// </summary>
        PeakReached = 40,

        /// <summary>
        /// Agent event: the program asked for a snapshot (its name).
        /// </summary>
        CollectSnapshotRequested = 41,

        /// <summary>
        /// Agent event: the process is ending (its exit code).
        /// </summary>
        ProcessExited = 42
    }
}
