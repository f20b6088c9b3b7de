/*
 * Checksum, symbol offset, module number and name; here the module is a uint, unlike the ushort in
 * ProcedureReferenceSymbol.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ReferenceSymbol
    {
        internal uint Checksum;
        internal uint SymbolOffset;
        internal uint Module;
        internal string Name;
    }
}
