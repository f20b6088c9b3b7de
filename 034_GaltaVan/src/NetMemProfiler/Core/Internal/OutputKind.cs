/*
 * Output kinds; Format is zero and so the default value.
 */
namespace NetMemProfiler.Core.Internal
{
    internal enum OutputKind : int
    {
        Format = 0,
        Text = 1
    }
}
