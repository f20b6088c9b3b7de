/*
 * Wraps one 64-bit double value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct Real64Leaf
    {
        internal double Value;
    }
}
