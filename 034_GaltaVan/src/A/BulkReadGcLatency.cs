using System.Runtime;

namespace A
{
    /// <summary>
    /// Holds back the garbage collector's background work while a bulk of session data is read
    /// (Enter), until the last reader is done (Exit): calls nest, and the latency mode that was set
    /// before the first Enter is set again by the last Exit.
    /// </summary>
    internal static class BulkReadGcLatency
    {
        private static readonly object syncRoot = new object();
        private static int depth;
        private static GCLatencyMode previousMode;

        internal static void Enter()
        {
            lock (syncRoot)
            {
                if (depth++ == 0)
                {
                    previousMode = GCSettings.LatencyMode;
                    GCSettings.LatencyMode = GCLatencyMode.SustainedLowLatency;
                }
            }
        }

        internal static void Exit()
        {
            lock (syncRoot)
            {
                if (depth > 0 && --depth == 0)
                    GCSettings.LatencyMode = previousMode;
            }
        }
    }
}
