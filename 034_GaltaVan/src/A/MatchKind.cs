/*
 * Match quality: None is zero, Partial is one and Exact is two.
 */
namespace A
{
    internal enum MatchKind
    {
        None = 0, Partial, Exact
    }
}
