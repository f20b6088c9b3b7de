/*
 * Carries a byte array with no further structure.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct OpaqueBlock
    {
        internal byte[] Data;
    }
}
