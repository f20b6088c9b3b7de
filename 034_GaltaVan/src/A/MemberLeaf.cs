/*
 * Data member with attributes, a type index, an offset stored as raw bytes, and a name.
 */
namespace A
{
    internal struct MemberLeaf
    {
        internal ushort Attributes;
        internal uint Index;
        internal byte[] Offset;
        internal string Name;
    }
}
