/*
 * Pointer-to-member kinds running from Undefined at zero to FunctionGeneral at eight.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum PointerToMemberKind
    {
        Undefined, DataSingle, DataMultiple, DataVirtual, DataGeneral, FunctionSingle, FunctionMultiple, FunctionVirtual, FunctionGeneral
    }
}
