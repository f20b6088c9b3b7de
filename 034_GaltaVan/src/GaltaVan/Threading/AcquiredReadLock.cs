using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// A reader lock held on a <see cref="ReaderWriterLock"/>, released by Dispose.
    /// </summary>
    public struct AcquiredReadLock : IDisposable
    {
        private readonly ReaderWriterLock m_rwLock;

        internal AcquiredReadLock(ReaderWriterLock rwLock)
        {
            m_rwLock = rwLock;
        }

        public void Dispose()
        {
            ReaderWriterLock rwLock = m_rwLock;
            if (rwLock != null)
                rwLock.ReleaseReaderLock();
        }
    }
}
