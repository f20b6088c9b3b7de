/*
 * A uint signature paired with an object name string.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ObjectNameSymbol
    {
        internal uint Signature;
        internal string Name;
    }
}
