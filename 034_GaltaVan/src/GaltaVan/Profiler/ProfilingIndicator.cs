using System.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Counts the sessions of this program that are profiling (starting or running): each session
    /// activates it as it starts and deactivates it once it has stopped.
    /// </summary>
    internal static class ProfilingIndicator
    {
        private static int activeCount;

        internal static void Activate()
        {
            Interlocked.Increment(ref activeCount);
        }

        internal static void Deactivate()
        {
            Interlocked.Decrement(ref activeCount);
        }
    }
}
