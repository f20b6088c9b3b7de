/*
 * Leaf payload kept as an uninterpreted byte array.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct RawDataLeaf
    {
        internal byte[] Data;
    }
}
