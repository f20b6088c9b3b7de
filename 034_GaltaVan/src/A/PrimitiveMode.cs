/*
 * Modes 0 to 7, Direct first; their values line up with the mode digit of PrimitiveTypeIndex
 * values.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum PrimitiveMode
    {
        Direct = 0, NearPointer, FarPointer, HugePointer, Near32Pointer, Far32Pointer, Near64Pointer, Near128Pointer
    }
}
