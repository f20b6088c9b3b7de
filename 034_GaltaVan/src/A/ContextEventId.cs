/*
 * Three consecutive event ids, 1950 to 1952, named only by position.
 */
namespace A
{
    using GaltaVan;

    internal enum ContextEventId
    {
        First = 1950,
        Second = 1951,
        Third = 1952
    }
}
