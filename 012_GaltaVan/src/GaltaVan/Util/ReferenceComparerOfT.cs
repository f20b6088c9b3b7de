using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GaltaVan.Util
{
    /// <summary>
    /// Compares objects by reference identity, whatever Equals and GetHashCode they override.
    /// </summary>
    public class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        public bool Equals(T x, T y)
        {
            return object.ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
