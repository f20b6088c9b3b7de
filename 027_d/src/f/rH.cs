namespace f
{
    using System.Collections.Generic;

    /// <summary>
    /// Collection helpers.
    /// </summary>
    internal static class rH
    {
        /// <summary>
        /// Copies the collection into a new array, so later changes to the collection don't reach
        /// it. A null collection gives null.
        /// </summary>
        internal static T[] ToArray<T>( ICollection<T> a )
        {
            if( a == null )
                return null;

            T[] result = new T[ a.Count ];
            a.CopyTo( result, 0 );
            return result;
        }
    }
}
