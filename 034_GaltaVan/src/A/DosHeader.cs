/*
 * Fixed 64-byte DOS header view that declares just the magic word and the offset of the following
 * header.
 */
namespace A
{
    #region Using Directives

    using System.Runtime.InteropServices;

    #endregion

    [StructLayout(LayoutKind.Explicit, Size = 64)]
    internal struct DosHeader
    {
        public const short Signature = 0x5A4D;
        [FieldOffset(0)]
        public short Magic;
        /// <summary>
        /// File offset of the NT headers, read from byte 0x3C as the PE format defines it.
        /// </summary>
        [FieldOffset(0x3c)]
        public int NewHeaderOffset;
    }
}
