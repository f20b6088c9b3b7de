/*
 * Creates a ProcessStarter from an active session and its start info.
 */
namespace GaltaVan.Profiler
{
	public interface IProcessStarterFactory
	{
		ProcessStarter Create(ActiveSession session, ProfileProcessStartInfo startInfo);
	}
}
