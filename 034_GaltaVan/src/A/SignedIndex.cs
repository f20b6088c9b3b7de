/*
 * Wraps a signed int that serves as an index.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct SignedIndex
    {
        internal int Value;
    }
}
