/*
 * Overlays the start of a DOS executable header, reading two fields at fixed byte offsets.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace A
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct ImageDosHeader {
        [FieldOffset(0)] internal ushort Magic;
        [FieldOffset(60)] internal int NewHeaderOffset;
    }
}
