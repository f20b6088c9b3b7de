using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Keeps one shared object for each distinct value (by Equals), so that equal values held in
    /// many places take the memory of one. An item seen for the first time is converted by the
    /// pool's factory (or kept as it is when there is no factory), and the converted object is what
    /// the pool hands out from then on.
    /// </summary>
    internal class InterningPool<T> where T : class
    {
        private readonly Func<T, T> factory;
        private readonly Dictionary<T, T> pool = new Dictionary<T, T>();

        internal InterningPool(Func<T, T> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// The pooled object equal to <paramref name="item"/>.
        /// </summary>
        internal T Intern(T item)
        {
            if (item == null)
                return null;

            lock (this.pool)
            {
                T pooled;
                if (!this.pool.TryGetValue(item, out pooled))
                {
                    pooled = this.factory != null ? this.factory(item) : item;
                    this.pool.Add(pooled, pooled);
                }
                return pooled;
            }
        }

        internal T this[T item]
        {
            get { return this.Intern(item); }
        }
    }
}
