/*
 * Unsigned 128-bit value held as low and high ulong halves.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct UOctLeaf
    {
        internal ulong Low;
        internal ulong High;
    }
}
