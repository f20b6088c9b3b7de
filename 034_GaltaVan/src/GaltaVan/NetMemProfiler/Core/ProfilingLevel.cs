/*
 * Ranks profiling levels from None (0) to High (3), so comparing members orders them.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal enum ProfilingLevel
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
