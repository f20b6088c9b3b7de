using System.Collections.Generic;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Hands out one shared instance for each distinct value: the first value seen is kept, and
    /// any equal value (by the comparer) is answered with that kept instance.
    /// </summary>
    internal class CachedLazy<T> where T : class
    {
        private readonly Dictionary<T, T> cache;

        public CachedLazy(IEqualityComparer<T> comparer)
        {
            this.cache = new Dictionary<T, T>(comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>
        /// The cached instance equal to <paramref name="value"/>; null stays null.
        /// </summary>
        public T this[T value]
        {
            get
            {
                if (value == null)
                    return null;
                T cached;
                if (!cache.TryGetValue(value, out cached))
                {
                    cache.Add(value, value);
                    cached = value;
                }
                return cached;
            }
        }

        public void Clear()
        {
            cache.Clear();
        }
    }
}
