/*
 * Attributes, type index and name of a static member.
 */
namespace A
{
    internal struct StaticMemberLeaf
    {
        internal ushort Attributes;
        internal uint Index;
        internal string Name;
    }
}
