/*
 * Offset, a ushort line number and uint flags for one line.
 */
namespace A
{
    internal struct LineEntry
    {
        internal uint Offset;
        internal ushort Line;
        internal uint Flags;
    }
}
