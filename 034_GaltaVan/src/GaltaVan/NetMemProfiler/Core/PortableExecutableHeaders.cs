/*
 * Managed layouts of Portable Executable headers: the DOS header's signature and pointer to the NT
 * headers, the file header, the 32-bit and 64-bit optional headers, and debug and resource
 * directory records. Layout attributes, or the default sequential layout of C# structs, fix the
 * field order. With those layouts the marshaled sizes come to 64 bytes for the DOS header and 20
 * for the file header. The NT headers prefix takes 24 bytes and the two optional headers 96 and
 * 112. A debug directory entry is 28 bytes, and each resource structure is 16.
 */
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// Maps only Magic at byte 0 and NewHeaderOffset at byte 60; Size = 64 keeps the struct as long
    /// as the whole header.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    internal struct ImageDosHeader
    {
        /// <summary>
        /// A short, the same type as Magic, so the two compare without a cast.
        /// </summary>
        public const short DosSignature = 23117;

        [FieldOffset(0)]
        public short Magic;

        /// <summary>
        /// The PE format stores here the file offset of the NT headers. It is signed, so a damaged
        /// image can give a negative value that must be range-checked before use.
        /// </summary>
        [FieldOffset(60)]
        public int NewHeaderOffset;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ImageFileHeader
    {
        public ushort Machine;
        public ushort NumberOfSections;
        public uint TimeDateStamp;
        public uint PointerToSymbolTable;
        public uint NumberOfSymbols;
        public ushort SizeOfOptionalHeader;
        public ushort Characteristics;
    }

    /// <summary>
    /// Covers Signature and FileHeader only, 4 + 20 = 24 bytes. The PE format chooses the 32-bit or
    /// 64-bit optional header that follows by that header's Magic.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ImageNtHeaders
    {
        public uint Signature;
        public ImageFileHeader FileHeader;
    }

    /// <summary>
    /// Pack = 1 with these fields gives 96 bytes; the struct ends at NumberOfRvaAndSizes, and the
    /// data directory entries follow in the PE format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ImageOptionalHeader32
    {
        public ushort Magic;
        public byte MajorLinkerVersion;
        public byte MinorLinkerVersion;
        public uint SizeOfCode;
        public uint SizeOfInitializedData;
        public uint SizeOfUninitializedData;
        public uint AddressOfEntryPoint;
        public uint BaseOfCode;
        public uint BaseOfData;
        public uint ImageBase;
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
        public uint SizeOfStackReserve;
        public uint SizeOfStackCommit;
        public uint SizeOfHeapReserve;
        public uint SizeOfHeapCommit;
        public uint LoaderFlags;
        public uint NumberOfRvaAndSizes;
    }

    /// <summary>
    /// Compared with the 32-bit form, there is no BaseOfData, and ImageBase plus the four stack and
    /// heap sizes are ulong, giving 112 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ImageOptionalHeader64
    {
        public ushort Magic;
        public byte MajorLinkerVersion;
        public byte MinorLinkerVersion;
        public uint SizeOfCode;
        public uint SizeOfInitializedData;
        public uint SizeOfUninitializedData;
        public uint AddressOfEntryPoint;
        public uint BaseOfCode;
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
        public ulong SizeOfStackReserve;
        public ulong SizeOfStackCommit;
        public ulong SizeOfHeapReserve;
        public ulong SizeOfHeapCommit;
        public uint LoaderFlags;
        public uint NumberOfRvaAndSizes;
    }

    /// <summary>
    /// A plain int enum, so a Type value outside these names is still stored as a number.
    /// </summary>
    internal enum DebugDirectoryType : int
    {
        Unknown = 0,
        Coff = 1,
        CodeView = 2,
        Fpo = 3,
        Misc = 4,
        Reserved10 = 10,
    }

    /// <summary>
    /// Eight fields in 4-byte slots (two shorts share one) make 28 bytes with no padding; fields
    /// are signed int, so values from 2^31 up show as negative.
    /// </summary>
    internal struct ImageDebugDirectory
    {
        public int Characteristics;
        public int TimeDateStamp;
        public short MajorVersion;
        public short MinorVersion;
        public DebugDirectoryType Type;
        public int SizeOfData;
        public int AddressOfRawData;
        public int PointerToRawData;
    }

    internal struct ImageResourceDirectory
    {
        public int Characteristics;
        public int TimeDateStamp;
        public short MajorVersion;
        public short MinorVersion;
        /// <summary>
        /// In the PE format, NumberOfNamedEntries + NumberOfIdEntries entries follow this header,
        /// for example 2 + 3 = 5.
        /// </summary>
        public ushort NumberOfNamedEntries;
        public ushort NumberOfIdEntries;
    }

    internal struct ImageResourceDataEntry
    {
        public int OffsetToData;
        public int Size;
        public int CodePage;
        public int Reserved;
    }
}
