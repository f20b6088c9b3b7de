/*
 * Declares an empty sealed class, with no members, in this namespace.
 */
namespace ProfilerUi
{
    internal sealed class ViewConstants
    {
    }
}
