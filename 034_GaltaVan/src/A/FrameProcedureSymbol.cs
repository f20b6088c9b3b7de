/*
 * Frame size, padding size and offset, saved-register size, exception handler offset and section,
 * and flags for one procedure frame.
 */
namespace A
{
    using System;
    internal struct FrameProcedureSymbol
    {
        internal uint FrameSize;
        internal uint PaddingSize;
        internal uint PaddingOffset;
        internal uint SavedRegistersSize;
        internal uint ExceptionHandlerOffset;
        internal ushort ExceptionHandlerSection;
        internal uint Flags;
    }
}
