/*
 * Wraps one signed 32-bit int value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct LongLeaf
    {
        internal int Value;
    }
}
