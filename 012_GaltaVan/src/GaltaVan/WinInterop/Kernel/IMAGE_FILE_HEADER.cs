/*
 * PE file header fields in native order; together the seven fields occupy 20 bytes.
 */
using System;

namespace GaltaVan.WinInterop.Kernel
{
  internal struct IMAGE_FILE_HEADER
  {
    public UInt16 Machine;
    public UInt16 NumberOfSections;
    public UInt32 TimeDateStamp;
    public UInt32 PointerToSymbolTable;
    public UInt32 NumberOfSymbols;
    public UInt16 SizeOfOptionalHeader;
    public UInt16 Characteristics;
  }
}
