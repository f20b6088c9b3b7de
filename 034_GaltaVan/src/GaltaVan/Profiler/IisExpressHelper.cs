using System;
using System.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Profiling ASP.NET under IIS restarts the web services with the profiler loaded, so only
    /// one profiler session on the machine may do it at a time. The sessions share a named
    /// semaphore: the one that acquires it holds it until its IIS session has stopped.
    /// </summary>
    public static class IisExpressHelper
    {
        private const string AspProfilingSemaphoreName = "GaltaVan.NetMemProfiler.AspProfiling";

        private static readonly object syncRoot = new object();

        private static Semaphore aspProfilingSemaphore;

        /// <summary>
        /// Takes the ASP.NET profiling lock; false when another session holds it.
        /// </summary>
        public static bool AcquireAspProfiling()
        {
            lock (syncRoot)
            {
                if (aspProfilingSemaphore != null)
                    return false;

                var semaphore = new Semaphore(1, 1, AspProfilingSemaphoreName);
                if (!semaphore.WaitOne(0))
                {
                    semaphore.Dispose();
                    return false;
                }

                aspProfilingSemaphore = semaphore;
                return true;
            }
        }

        /// <summary>
        /// Lets go of the ASP.NET profiling lock, if this process holds it.
        /// </summary>
        public static void ReleaseAspProfiling()
        {
            lock (syncRoot)
            {
                if (aspProfilingSemaphore == null)
                    return;

                aspProfilingSemaphore.Release();
                aspProfilingSemaphore.Dispose();
                aspProfilingSemaphore = null;
            }
        }
    }
}
