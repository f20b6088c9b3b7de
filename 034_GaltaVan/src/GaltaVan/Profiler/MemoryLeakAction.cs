/*
 * Memory leak handling: AskUser 0, PerformActions 1.
 */
namespace GaltaVan.Profiler
{
    public enum MemoryLeakAction
    {
        AskUser,

        PerformActions,
    }
}
