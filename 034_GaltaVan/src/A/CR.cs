using System.Runtime;

namespace A
{
    /// <summary>
    /// Holds back the garbage collector's background work while a bulk of session data is read
    /// (W), until the last reader is done (C): calls nest, and the latency mode that was set
    /// before the first W is set again by the last C.
    /// </summary>
    internal static class CR
    {
        private static readonly object syncRoot = new object();
        private static int depth;
        private static GCLatencyMode previousMode;

        internal static void W()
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

        internal static void C()
        {
            lock (syncRoot)
            {
                if (depth > 0 && --depth == 0)
                    GCSettings.LatencyMode = previousMode;
            }
        }
    }
}
