/*
 * Type index paired with an Attributes value of type FUA.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct TypedAttributes
    {
        internal uint TypeIndex;
        internal FUA Attributes;
    }
}
