/*
 * Enumerator with ushort attributes, a value kept as bytes, and a name.
 */
namespace A
{
    internal struct EnumerateLeaf
    {
        internal ushort Attributes;
        internal byte[] Value;
        internal string Name;
    }
}
