/*
 * Padding, a uint index and a name for a friend function.
 */
namespace A
{
    internal struct FriendFunctionLeaf
    {
        internal ushort Padding;
        internal uint Index;
        internal string Name;
    }
}
