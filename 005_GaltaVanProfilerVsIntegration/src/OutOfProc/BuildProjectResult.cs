/*
 * Result of a project build: success, failure, or failed initialization.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	public enum BuildProjectResult
	{
		Success,
		Fail,
		InitializeFailed
	}
}
