/*
 * Index of the modified type plus ushort attribute bits.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ModifierLeaf
    {
        internal uint TypeIndex;
        internal ushort Attributes;
    }
}
