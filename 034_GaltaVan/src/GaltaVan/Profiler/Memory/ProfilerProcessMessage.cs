/*
 * Process lifecycle message codes, numbered consecutively from 1950 through 1952.
 */
namespace GaltaVan.Profiler.Memory {
    internal enum ProfilerProcessMessage : int {
        ProcessStarted = 1950,
        ProcessAttached = 1951,
        ProcessExited = 1952,
    }
}
