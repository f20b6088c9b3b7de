/*
 * Binds a name to a type index.
 */
namespace A
{
    internal struct UserDefinedTypeSymbol
    {
        internal uint TypeIndex;
        internal string Name;
    }
}
