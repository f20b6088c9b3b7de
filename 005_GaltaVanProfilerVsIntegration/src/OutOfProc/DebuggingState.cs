/*
 * Debugging states: none, running, stopped at a break, native break.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	public enum DebuggingState
	{
		None,
		Running,
		Break,
		NativeBreak
	}
}
