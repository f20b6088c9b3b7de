/*
 * An outer struct whose only member is a nested Body pairing a type index with attributes.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct PointerLeaf
    {
        internal struct Body
        {
            internal uint TypeIndex;
            internal PointerAttributes Attributes;
        }
    }
}
