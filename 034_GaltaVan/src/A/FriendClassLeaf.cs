/*
 * A padding ushort followed by the type index of the friend class.
 */
namespace A
{
    internal struct FriendClassLeaf
    {
        internal ushort Padding;
        internal uint TypeIndex;
    }
}
