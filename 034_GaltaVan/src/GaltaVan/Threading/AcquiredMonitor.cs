using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// A monitor entered on an object, exited by Dispose (on the thread that entered it).
    /// </summary>
    public struct AcquiredMonitor : IDisposable
    {
        private readonly object m_syncRoot;

        internal AcquiredMonitor(object syncRoot)
        {
            m_syncRoot = syncRoot;
        }

        public void Dispose()
        {
            object syncRoot = m_syncRoot;
            if (syncRoot != null)
                Monitor.Exit(syncRoot);
        }
    }
}
