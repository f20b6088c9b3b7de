using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The interning pool under the name the allocator comparers use: the indexer hands out the
    /// one shared object equal to the key, created by the factory (or the key itself) on first use.
    /// </summary>
    internal sealed class KeyedGrow<T> : InterningPool<T> where T : class
    {
        internal KeyedGrow(Func<T, T> factory)
            : base(factory)
        {
        }
    }
}
