using System;
using System.Threading;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Implements a simple thread safe reference counting.
    /// </summary>
    public struct RefCountImpl
    {
        private int refCount;

        /// <summary>
        /// Returns true if at least one reference is held.
        /// </summary>
        public bool HasReference => Volatile.Read(ref this.refCount) > 0;

        /// <summary>
        /// Initializes the reference count.
        /// </summary>
        /// <exception cref="InvalidOperationException">The reference count has already been initialized.</exception>
        public void Init()
        {
            // Moves the count from 0 to 1 only once. Calling Init again while references are held
            // throws.
            if (Interlocked.CompareExchange(ref this.refCount, 1, 0) != 0)
                throw new InvalidOperationException("Object is already initialized.");
        }

        /// <summary>
        /// Increments the reference count.
        /// </summary>
        /// <exception cref="InvalidOperationException">No references are held.</exception>
        public void AddRef()
        {
            // The check and the increment are separate steps, so a concurrent Release to zero can
            // slip between them. TryAddRef closes that gap with a compare-and-swap loop.
            if (Volatile.Read(ref this.refCount) == 0)
                throw new InvalidOperationException("Object is already released.");

            Interlocked.Increment(ref this.refCount);
        }

        /// <summary>
        /// Tries to increase the reference count by one. This will fail if the reference
        /// count has already been decreased to zero.
        /// </summary>
        /// <returns>True if the count was increased.</returns>
        public bool TryAddRef()
        {
            int currDecreasedRefCount;
            while (true)
            {
                currDecreasedRefCount = Volatile.Read(ref this.refCount);
                if (currDecreasedRefCount > 0)
                {
                    // Retries whenever another thread changed the count between the read and the
                    // swap.
                    if (Interlocked.CompareExchange(ref this.refCount, currDecreasedRefCount + 1, currDecreasedRefCount) != currDecreasedRefCount)
                        continue;

                    return true;
                }

                break;
            }

            return false;
        }

        /// <summary>
        /// Decreases the reference count.
        /// </summary>
        /// <exception cref="InvalidOperationException">No references are held.</exception>
        /// <returns>True if this was the last shared reference.</returns>
        public bool Release()
        {
            // Releasing more times than references were added throws here instead of driving the
            // count negative.
            if (this.refCount == 0)
            {
                throw new InvalidOperationException("Object is already released.");
            }

            if (Interlocked.Decrement(ref this.refCount) == 0)
                return true;

            return false;
        }
    }
}
