/*
 * A two-valued scope kind, 0 and 1, named only by position.
 */
namespace A
{

    internal enum IssueScopeKind
    {
        First = 0,
        Second = 1
    }
}
