/*
 * Packed uint signature followed directly by a FileHeader of type AKA.
 */
namespace A
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ImageNtHeaders
    {
        public uint Signature;
        public AKA FileHeader;
    }
}
