/*
 * Wraps a single string value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct StringLeaf
    {
        internal string Value;
    }
}
