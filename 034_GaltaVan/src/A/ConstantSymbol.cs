/*
 * Named constant with a type index, flags and its value kept as raw bytes.
 */
namespace A
{
    internal struct ConstantSymbol
    {
        internal uint TypeIndex;
        internal uint Flags;
        internal byte[] Value;
        internal string Name;
    }
}
