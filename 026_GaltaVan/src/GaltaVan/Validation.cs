namespace GaltaVan
{
    using System.Collections.Generic;

    /// <summary>
    /// Value comparisons for the Equals methods of definitions that hold lists.
    /// </summary>
    internal static class Validation
    {
        /// <summary>
        /// True when both lists are null, or hold equal items in the same order.
        /// </summary>
        internal static bool IsEqual<T>(IList<T> list1, IList<T> list2)
        {
            if (list1 == null || list2 == null)
                return list1 == null && list2 == null;

            if (list1.Count != list2.Count)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list1.Count; i++)
            {
                if (!comparer.Equals(list1[i], list2[i]))
                    return false;
            }

            return true;
        }
    }
}
