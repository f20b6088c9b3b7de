/*
 * Coordinates reader-writer locking for a series that may depend on other series. Subclasses
 * supply the primitive through the four Core hooks. Taking this lock, for reading or for a full
 * write, also read-locks every base lock in order, and leaving releases them in reverse. A count
 * of threads waiting to write lets long readers poll HasPendingWriter and back off. Callers
 * receive a disposable struct token and release the lock by disposing it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class RealTimeSeriesLock
    {
        /// <summary>
        /// The thread holding the write lock, cleared on leave; it lets HasPendingWriter ignore the
        /// pending count when the current writer asks.
        /// </summary>
        private Thread writerThread;

        private int nPendingWriters;
        private RealTimeSeriesLock[] baseBufferLocks;

        /// <summary>
        /// Set while the write is a shallow one, which tells LeaveWrite to skip the base locks it
        /// never entered.
        /// </summary>
        private bool hasShallowWriteLock;

        internal RealTimeSeriesLock(RealTimeSeriesLock baseBufferLock = null)
        {
            if (baseBufferLock != null)
            {
                this.baseBufferLocks = new[] { baseBufferLock };
            }
        }

        internal void SetBaseBufferLocks(IEnumerable<RealTimeSeriesLock> locks)
        {
            if (locks != null)
            {
                var lockList = new List<RealTimeSeriesLock>();
                foreach (RealTimeSeriesLock curLock in locks)
                {
                    // Duplicates are dropped so the same base lock is not read-entered twice per
                    // acquisition; for example, [A, B, A] becomes [A, B].
                    if (!lockList.Contains(curLock))
                        lockList.Add(curLock);
                }

                this.baseBufferLocks = lockList.ToArray();
            }
            else
                this.baseBufferLocks = null;
        }

        public AcquiredReadLock EnterRead()
        {
            this.EnterReadCore();
            // Own lock first, then base locks in array order; LeaveRead undoes them in reverse.
            if (baseBufferLocks != null)
            {
                for (int i = 0; i < baseBufferLocks.Length; i++)
                {
                    baseBufferLocks[i].EnterRead();
                }
            }

            return new AcquiredReadLock(this);
        }

        protected void LeaveRead()
        {
            if (baseBufferLocks != null)
            {
                for (int i = baseBufferLocks.Length - 1; i >= 0; i--)
                {
                    baseBufferLocks[i].LeaveRead();
                }
            }

            this.LeaveReadCore();
        }

        public AcquiredWriteLock EnterWrite()
        {
            // Counted before blocking so that readers already inside can see a writer waiting; the
            // finally keeps the count right even when EnterWriteCore throws.
            Interlocked.Increment(ref nPendingWriters);
            try
            {
                this.EnterWriteCore();
            }
            finally
            {
                Interlocked.Decrement(ref nPendingWriters);
            }

            if (this.hasShallowWriteLock)
            {
                // The exclusive lock is given back before throwing, so a failed attempt leaves it
                // free.
                LeaveWriteCore();
                throw new InvalidOperationException(
                    "Cannot acquire write lock when a shallow write lock is already acquired.");
            }

            this.writerThread = Thread.CurrentThread;
            if (baseBufferLocks != null)
            {
                for (int i = 0; i < baseBufferLocks.Length; i++)
                {
                    baseBufferLocks[i].EnterRead();
                }
            }

            return new AcquiredWriteLock(this);
        }

        /// <summary>
        ///     Enters a write lock, but doesn't prevent readers from accessing the lock.
        /// </summary>
        /// <remarks>
        ///     One difference from regular write locks are that base buffer locks are not entered during shallow write locks.
        /// </remarks>
        internal AcquiredWriteLock EnterShallowWrite()
        {
            Interlocked.Increment(ref this.nPendingWriters);
            try
            {
                this.EnterWriteCore();
            }
            finally
            {
                Interlocked.Decrement(ref nPendingWriters);
            }

            var thisThread = Thread.CurrentThread;
            // writerThread is cleared on leave, so it only matches a write this thread still
            // holds.
            if (ReferenceEquals(this.writerThread, thisThread) &&
                !this.hasShallowWriteLock)
            {
                LeaveWriteCore();
                throw new InvalidOperationException(
                    "Cannot acquire shallow write lock when a write lock is already acquired.");
            }

            this.writerThread = thisThread;
            this.hasShallowWriteLock = true;

            return new AcquiredWriteLock(this);
        }


        private void LeaveWrite()
        {
            if (!this.hasShallowWriteLock && baseBufferLocks != null)
            {
                for (int i = baseBufferLocks.Length - 1; i >= 0; i--)
                {
                    baseBufferLocks[i].LeaveRead();
                }
            }

            // The flags are reset while the exclusive lock is still held.
            this.hasShallowWriteLock = false;
            this.writerThread = null;
            this.LeaveWriteCore();
        }

        protected abstract void EnterReadCore();

        protected abstract void LeaveReadCore();

        protected abstract void EnterWriteCore();

        protected abstract void LeaveWriteCore();

        internal bool HasPendingWriter
        {
            get
            {
                var thisThread = Thread.CurrentThread;
                // Volatile read because writers change the count from other threads, and this
                // getter takes no lock.
                if (Volatile.Read(ref this.nPendingWriters) > 0 &&
                    !ReferenceEquals(this.writerThread, thisThread))
                {
                    return true;
                }

                RealTimeSeriesLock[] locks = baseBufferLocks;
                if (locks != null)
                {
                    // Recurses into the base locks, so a writer waiting on any source, at any
                    // depth, also counts.
                    for (int i = 0; i < locks.Length; i++)
                    {
                        if (locks[i].HasPendingWriter)
                            return true;
                    }
                }

                return false;
            }
        }

        public abstract bool HasLock { get; }

        public struct AcquiredReadLock : IDisposable
        {
            private RealTimeSeriesLock bufferLock;

            internal AcquiredReadLock(RealTimeSeriesLock bufferLock)
            {
                this.bufferLock = bufferLock;
            }

            /// <summary>
            /// A default-constructed token holds no lock, so disposing it does nothing.
            /// </summary>
            public void Dispose()
            {
                if (bufferLock != null)
                    bufferLock.LeaveRead();
            }
        }

        public struct AcquiredWriteLock : IDisposable
        {
            private RealTimeSeriesLock bufferLock;

            internal AcquiredWriteLock(RealTimeSeriesLock bufferLock)
            {
                this.bufferLock = bufferLock;
            }

            public void Dispose()
            {
                if (bufferLock != null)
                    bufferLock.LeaveWrite();
            }
        }
    }
}
