namespace GaltaVan.Profiler
{
	/// <summary>
	/// OnlyStarted comes first here, unlike the serialized enum. Mapping between the two by integer
	/// swaps the first two members.
	/// </summary>
	public enum AllowedProcess
	{
		/// <summary>
		/// Only the first process that directly, or indirectly, is started is allowed.
		/// </summary>
		OnlyStarted,

		/// <summary>
		/// If the application starts additional managed processes they are profiled too and saved in the same session.
		/// </summary>
		FirstManaged,

		/// <summary>
		/// All processes that are be started by the process that is started
		/// (regardless of whether their are managed or not) are profiled and saved in the same session.
		/// Corresponds to the .Net Memory Profiler 3.x behavior.
		/// </summary>
		All
	}
}
