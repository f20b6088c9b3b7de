/*
 * A four-valued update kind, 0 to 3, named only by position.
 */
namespace A
{
    internal enum UpdateKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3
    }
}
