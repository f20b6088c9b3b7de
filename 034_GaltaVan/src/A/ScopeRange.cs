/*
 * Start, end and next links with a length, a debug start and end window, a segment and flags.
 */
namespace A
{
    internal struct ScopeRange
    {
        internal uint Start;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal ushort Segment;
        internal ushort Flags;
    }
}
