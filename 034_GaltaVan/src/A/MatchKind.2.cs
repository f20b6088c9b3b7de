/*
 * A three-valued match kind, 0 to 2, named only by position.
 */
namespace A
{
    using GaltaVan.Metadata.Memory;

    internal enum MatchKind
    {
        First = 0,
        Second = 1,
        Third = 2
    }
}
