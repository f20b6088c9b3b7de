/*
 * Groups a ProcessInfo, a list of temporary file paths and a DbgLaunchAction.
 */
namespace GaltaVan.Profiler.VsIntegration
{
	using GaltaVan.Profiler.VsIntegration.Serialization;

	public class StartedProcessInfo
	{
		public ProcessInfo ProcessInfo { get; set; }

		public string[] TemporaryFiles { get; set; }

		public DbgLaunchAction LaunchAction { get; set; }
	}
}
