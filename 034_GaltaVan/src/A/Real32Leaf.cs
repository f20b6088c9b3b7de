/*
 * Wraps one 32-bit float value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct Real32Leaf
    {
        internal float Value;
    }
}
