/*
 * Int offset and size, short major and minor versions, ushort flags and a reserved ushort.
 */
namespace A
{
    using System;

    internal struct DebugInfoHeader
    {
        public int Offset;
        public int Size;
        public short MajorVersion;
        public short MinorVersion;
        public ushort Flags;
        public ushort Reserved;
    }
}
