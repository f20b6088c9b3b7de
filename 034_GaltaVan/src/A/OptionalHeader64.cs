/*
 * Byte-for-byte view of the 64-bit PE optional header; Pack = 1 keeps every field at its file
 * offset with no inserted padding.
 */
namespace A
{
    #region Using Directives

    using System.Runtime.InteropServices;
    #endregion

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct OptionalHeader64
    {
        public ushort Magic;
        public byte MajorLinkerVersion;
        public byte MinorLinkerVersion;

        public uint SizeOfCode;
        public uint SizeOfInitializedData;
        public uint SizeOfUninitializedData;
        public uint AddressOfEntryPoint;
        public uint BaseOfCode;
        /// <summary>
        /// ImageBase is 64-bit here and sits at offset 24, directly after BaseOfCode at offset 20.
        /// </summary>
        public ulong ImageBase;

        public uint SectionAlignment;
        public uint FileAlignment;
        public ushort MajorOperatingSystemVersion;
        public ushort MinorOperatingSystemVersion;
        public ushort MajorImageVersion;
        public ushort MinorImageVersion;
        public ushort MajorSubsystemVersion;
        public ushort MinorSubsystemVersion;
        public uint Win32VersionValue;
        public uint SizeOfImage;
        public uint SizeOfHeaders;
        public uint CheckSum;
        public ushort Subsystem;
        public ushort DllCharacteristics;
        /// <summary>
        /// The four stack and heap sizes are ulong values at offsets 72, 80, 88 and 96.
        /// </summary>
        public ulong SizeOfStackReserve;
        public ulong SizeOfStackCommit;
        public ulong SizeOfHeapReserve;
        public ulong SizeOfHeapCommit;
        public uint LoaderFlags;
        /// <summary>
        /// Counts the data directory entries; the struct ends after this field at 112 bytes.
        /// </summary>
        public uint NumberOfRvaAndSizes;

    }
}
