/*
 * Compares objects only by reference identity, giving no ordering between distinct objects.
 */
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Util
{
    public class ReferenceComparer : IComparer
    {
        public static readonly ReferenceComparer Comparer = new ReferenceComparer();

        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (x == y) return 0;
            // Any two distinct objects return 1, whichever comes first.
            return 1;
        }

        #endregion
    }
}
