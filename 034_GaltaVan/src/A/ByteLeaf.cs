/*
 * Single-field wrapper holding one unsigned byte value.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ByteLeaf
    {
        internal byte Value;
    }
}
