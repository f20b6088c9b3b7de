
/*
 * Profiler storage scopes, numbered Default 0 through LocalSession 5.
 */
namespace GaltaVan.Profiler
{
    public enum ProfilerStorageType
    {
        Default,

        Session,

        Project,

        Single,

        Global,

        LocalSession
    }
}
