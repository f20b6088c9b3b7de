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
		DocumentClosed
	}
}
