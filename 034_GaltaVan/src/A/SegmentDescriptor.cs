/*
 * Flags, overlay, offset, size, frame and name index for one segment.
 */
namespace A
{
    internal struct SegmentDescriptor
    {
        internal ushort Flags;
        internal ushort Overlay;
        internal uint Offset;
        internal uint Size;
        internal ushort Frame;
        internal ushort NameIndex;
    }
}
