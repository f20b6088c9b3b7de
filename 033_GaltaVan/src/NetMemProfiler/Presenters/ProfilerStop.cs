namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Says why profiling stopped, so handlers can tell a user stop from document shutdown.
	/// </summary>
	public enum ProfilerStop
	{
		/// <summary>
		/// User stopped the profiler without documentModel being closed.
		/// </summary>
		User,
		/// <summary>
		/// Automatic stopped, e.g. when profilee stopped
		/// </summary>
		Automatic,
		/// <summary>
		/// Stopped because the document is closing (not closed yet).
		/// </summary>
		DocumentClosing,
		/// <summary>
		/// Stopped because the document is closed.
		/// </summary>
		DocumentClosed,
		/// <summary>
		/// Stopped by a host without a more specific reason.
		/// </summary>
		Default,
		/// <summary>
		/// Stopped by the stop profiler command.
		/// </summary>
		Stop,
		/// <summary>
		/// Stopped by the stop step of a guide.
		/// </summary>
		StopProfiling,
		/// <summary>
		/// Stopped by the stop profiling task item.
		/// </summary>
		StopProfilerAndCollectSnapshot,
		/// <summary>
		/// Stopped before attaching to a process; no cancel is offered.
		/// </summary>
		Attach,
		/// <summary>
		/// Stopped before a quick attach; no cancel is offered and no peak snapshot is collected.
		/// </summary>
		QuickAttach,
		/// <summary>
		/// Stopped while closing; no peak snapshot is collected unless the session is saved.
		/// </summary>
		ExecuteStopAction
	}
}
