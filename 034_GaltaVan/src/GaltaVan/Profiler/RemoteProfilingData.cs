namespace GaltaVan.Profiler
{
	using System;
	using System.IO;
	
    /// <summary>
    /// Type of snapshot header.
    /// </summary>
    /// <exclude />
    public enum SnapShotHeaderType
    {
        /// <summary>
        /// Empty is 0, so an unset SnapShotHeaderType reads as Empty.
        /// </summary>
        Empty,

        /// <summary>
        /// Value 1, the only other header type.
        /// </summary>
        File
    }
    /// <summary>
    /// How much should we collect.
    /// </summary>
    /// <exclude />
    public enum SnapshotCollection
    {
        /// <summary>
        /// Undefined must be first
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Collect no data
        /// </summary>
        None,
        /// <summary>
        /// Collect full GC
        /// </summary>
        FullGC,
        /// <summary>
        /// Collect Gen0 GC
        /// </summary>
        Gen0GC,
        /// <summary>
        /// Collect peak
        /// </summary>
        Peak,
        /// <summary>
        /// Collect single GC
        /// </summary>
        SingleGC,
        /// <summary>
        /// A snapshot holding type data only. Numbered as in the serialized SnapshotCollection
        /// (where 6 is DebugSnapshot), since SerialConverters casts by value.
        /// </summary>
        TypeOnly = 7,
        /// <summary>
        /// A debug snapshot of a session; the serialized SnapshotCollection's DebugSnapshot.
        /// </summary>
        SessionDebugSnapshot = 6,
        /// <summary>
        /// A snapshot the user asks for, of every process or of the managed memory; the
        /// agent collects it after a full GC, so it shares FullGC's value.
        /// </summary>
        AllSnapshots = FullGC,
        ManagedMemory = FullGC,
        /// <summary>
        /// Collect a snapshot, and collect and fetch it into the comparison; both are full GC
        /// snapshots to the agent.
        /// </summary>
        Collect = FullGC,
        CollectAndFetch = FullGC
    }
    /// <summary>
    /// Why the profiling stopped.
    /// </summary>
    /// <exclude />
    public enum ProfilerStopReason
    {
        /// <summary>
        /// undefined
        /// </summary>
        None,

        /// <summary>
        /// The application was stopped by the profiler or through explicit user interaction.
        /// </summary>
        Normal,

        /// <summary>
        /// The target application was terminated (using another mechanism that the profiler).
        /// </summary>
        ApplicationTerminated,

        /// <summary>
        /// The connection between the profiler and the target application was lost.
        /// </summary>
        ConnectionLost,

        /// <summary>
        /// The profiling could not be started, possibly due of user interaction during the startup process.
        /// </summary>
        StartCanceled,

        /// <summary>
        /// The profiling could not be started.
        /// </summary>
        StartFailed,

        /// <summary>
        /// The profiling as aborted because it used to much memory.
        /// </summary>
        OutOfMemory,

		/// <summary>
		/// Unexpected stop reason
		/// </summary>
		Unexpected,

		/// <summary>
		/// Attaching the profiler failed
		/// </summary>
		AttachFailed,

        /// <summary>
        /// The profiling was stopped automatically
        /// </summary>
        Auto,

        /// <summary>
        /// Quick profiling stopped
        /// </summary>
        Quick,

        // Appended so the values of the members above stay the same, in the order of the
        // serialized ProfilerStopReason, which is cast to this one by value.
        Attach,
        Remote,
        ApplicationNotFound,
        ProcessManagerProcessNotFound,
        AttachAlreadyRunning,
        SessionTimedOut,
        AspNetNotLoaded,
        ServiceFailed,
    }
}
