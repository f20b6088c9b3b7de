/*
 * Slot index, type index and name for a local.
 */
namespace A
{
    internal struct LocalSlotSymbol
    {
        internal uint Index;
        internal uint TypeIndex;
        internal string Name;
    }
}
