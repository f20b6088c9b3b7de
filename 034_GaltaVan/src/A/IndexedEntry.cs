/*
 * A uint index with one byte each for kind and flags.
 */
namespace A
{
    internal struct IndexedEntry
    {
        internal uint Index;
        internal byte Kind;
        internal byte Flags;
    }
}
