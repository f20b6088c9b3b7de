/*
 * Checksum, symbol offset, token, ushort module and name of a referenced procedure.
 */
namespace A
{
    internal struct ProcedureReferenceSymbol
    {
        internal uint Checksum;
        internal uint SymbolOffset;
        internal uint Token;
        internal ushort Module;
        internal string Name;
    }
}
