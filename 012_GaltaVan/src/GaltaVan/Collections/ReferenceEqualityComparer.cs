using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Compares items by reference only, ignoring any Equals or GetHashCode that they override.
    /// </summary>
    public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
        where T : class
    {
        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
