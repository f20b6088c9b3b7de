/*
 * Pointer widths: Bits32 is zero and Bits64 is one.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum PointerSize
    {
        Bits32 = 0, Bits64
    }
}
