/*
 * Selects which set of property pages applies: default, session, session settings or project.
 */
namespace GaltaVan.Profiler.Settings
{
    public enum PropertyPagesSet
    {
        Default,

        Session,

        SessionSettings,

        Project
    }
}
