/*
 * Type index, a ushort register count and register list, and a name.
 */
namespace A
{
    internal struct ManyRegisterSymbol2
    {
        internal uint TypeIndex;
        internal ushort Count;
        internal ushort[] Registers;
        internal string Name;
    }
}
