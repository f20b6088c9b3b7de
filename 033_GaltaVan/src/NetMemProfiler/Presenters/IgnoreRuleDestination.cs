/*
 * Lists where an ignore rule may apply: all sessions, current session, or project.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
	public enum IgnoreRuleDestination
	{
		AllSessions,
		CurrentSession,
		Project,
	}
}
