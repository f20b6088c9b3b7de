using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// A writer lock held on a <see cref="ReaderWriterLock"/>, released by Dispose.
    /// </summary>
    public struct AcquiredWriteLock : IDisposable
    {
        private readonly ReaderWriterLock m_rwLock;

        internal AcquiredWriteLock(ReaderWriterLock rwLock)
        {
            m_rwLock = rwLock;
        }

        public void Dispose()
        {
            ReaderWriterLock rwLock = m_rwLock;
            if (rwLock != null)
                rwLock.ReleaseWriterLock();
        }
    }
}
