/*
 * When to send a session: Never 0, WhenFailed 1, Always 2.
 */
namespace GaltaVan.Profiler
{
	public enum SendProfilerSession
	{
		Never, WhenFailed, Always
	}
}
