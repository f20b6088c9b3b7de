/*
 * Which instances were retrieved: None 0, All 1, AllNew 2, Missing 3.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum RetrievedInstances
    {
        None,

        All,

        AllNew,

        Missing
    }
}
