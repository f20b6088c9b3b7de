/*
 * Wraps a single uint type index.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct TypeIndexLeaf
    {
        internal uint TypeIndex;
    }
}
