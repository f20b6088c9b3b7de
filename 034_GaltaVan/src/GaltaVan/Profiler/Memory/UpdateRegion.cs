using System.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Marks the stretches of work that update or analyse the compared data. Regions may nest and
    /// run on several threads at once; each Begin is paired with an End.
    /// </summary>
    internal static class UpdateRegion
    {
        private static int openRegions;

        internal static void Begin()
        {
            Interlocked.Increment(ref openRegions);
        }

        internal static void End()
        {
            Interlocked.Decrement(ref openRegions);
        }
    }
}
