/*
 * Wraps one unsigned 16-bit value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct UShortLeaf
    {
        internal ushort Value;
    }
}
