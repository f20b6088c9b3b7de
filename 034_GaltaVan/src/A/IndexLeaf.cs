/*
 * A padding ushort placed ahead of a uint index, in that field order.
 */
namespace A
{
    #region Using Directives

    #endregion

    internal struct IndexLeaf
    {
        internal ushort Padding;
        internal uint Index;
    }
}
