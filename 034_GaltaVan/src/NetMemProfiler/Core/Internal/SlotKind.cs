/*
 * Two slot kinds; Primary is zero and so the default value.
 */
namespace NetMemProfiler.Core.Internal
{
    internal enum SlotKind : int
    {
        Primary = 0,
        Secondary = 1
    }
}
