/*
 * Pairs a Start and an End value, both of type CGA.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct BoundaryPair
    {
        internal CGA Start;
        internal CGA End;
    }
}
