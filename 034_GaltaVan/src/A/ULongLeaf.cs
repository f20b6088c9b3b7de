/*
 * Wraps one uint value, 32 bits wide.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ULongLeaf
    {
        internal uint Value;
    }
}
