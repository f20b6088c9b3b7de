using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Provides a wrapper for an acquired reader lock for reader/writer protected objects.
    /// </summary>
    internal struct ReleasedReaderObject : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReleasedReaderObject"/>.
        /// </summary>
        /// <param name="acquiredLock">The acquired object.</param>
        internal ReleasedReaderObject(AcquiredChildObject acquiredLock)
        {
            // AcquiredChildObject may be a struct; if so, this field holds a copy, and assertions
            // act on that copy.
            m_acquiredLock = acquiredLock;
        }

        /// <summary>
        /// Releases the read lock protecting this resource.
        /// </summary>
        public void Dispose()
        {
            // Dispose does not release anything here; it only checks that the reader lock has
            // already been released.
            m_acquiredLock.AssertReaderLockReleased();
        }

        /// <summary>
        /// The acquired object held.
        /// </summary>
        private AcquiredChildObject m_acquiredLock;
    }

    /// <summary>
    /// Provides a wrapper for an acquired writer lock for reader/writer protected objects.
    /// </summary>
    internal struct ReleasedWriterObject : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReleasedWriterObject"/>.
        /// </summary>
        /// <param name="acquiredLock">The acquired object.</param>
        internal ReleasedWriterObject(AcquiredChildObject acquiredLock)
        {
            // The handle is kept so that Dispose can check release state on the same object that
            // was acquired.
            m_acquiredLock = acquiredLock;
        }

        /// <summary>
        /// Releases the write lock protecting this resource.
        /// </summary>
        public void Dispose()
        {
            // Checks that the writer lock was released earlier; it does not release the lock
            // itself.
            m_acquiredLock.AssertWriterLockReleased();
        }

        /// <summary>
        /// The acquired object held.
        /// </summary>
        private AcquiredChildObject m_acquiredLock;
    }

    /// <summary>
    /// Provides data for a lock releasing event.
    /// </summary>
    internal class ModifyLockReleasingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyLockReleasingEventArgs"/>.
        /// </summary>
        /// <param name="acquiredLock">The acquired modify lock.</param>
        internal ModifyLockReleasingEventArgs(AcquiredModifyLock acquiredLock)
        {
            // The setter is private, so handlers can read which lock is being released but cannot
            // replace it.
            AcquiredLock = acquiredLock;
        }

        /// <summary>
        /// Gets the modify lock being released.
        /// </summary>
        /// <value>Returns the modify lock released.</value>
        internal AcquiredModifyLock AcquiredLock { get; private set; }
    }
}
