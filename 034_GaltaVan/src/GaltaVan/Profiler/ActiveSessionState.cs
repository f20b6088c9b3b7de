namespace GaltaVan.Profiler
{
	/// <summary>
	/// The lifecycle runs Idle, Starting, Running, Stopping, Stopped.
	/// </summary>
	public enum ActiveSessionState
	{
		/// <summary>
		/// The session is not active.
		/// </summary>
		Idle,

		/// <summary>
		/// Awaiting the .NET process to connect.
		/// </summary>
		Starting,

		/// <summary>
		/// A .NET process is profiled.
		/// </summary>
		Running,

		/// <summary>
		/// The profiler is stopping.
		/// </summary>
		Stopping,

		/// <summary>
		/// The profiler is stopped.
		/// </summary>
		Stopped
	}
}
