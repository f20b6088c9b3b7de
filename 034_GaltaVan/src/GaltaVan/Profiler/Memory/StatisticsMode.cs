/*
 * Whether statistics show current values or accumulated totals.
 */
namespace GaltaVan.Profiler.Memory {
    internal enum StatisticsMode : int {
        Current = 0,
        Accumulated = 1,
    }
}
