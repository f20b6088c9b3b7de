/*
 * Wraps one signed 16-bit value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ShortLeaf
    {
        internal short Value;
    }
}
