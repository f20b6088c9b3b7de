/*
 * Reference kinds; Strong is zero and so the default value.
 */
namespace NetMemProfiler.Core.Internal
{
    internal enum ReferenceKind : int
    {
        Strong = 0x0,
        Weak = 1,
        Pinned = 2,
        Root = 3
    }
}
