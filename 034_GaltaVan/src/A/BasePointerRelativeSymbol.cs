/*
 * Type index and name with a signed Offset, so negative displacements can be stored.
 */
namespace A
{
    internal struct BasePointerRelativeSymbol
    {
        internal int Offset;
        internal uint TypeIndex;
        internal string Name;
    }
}
