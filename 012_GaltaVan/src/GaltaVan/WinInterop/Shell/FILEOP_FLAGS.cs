/*
 * Combinable shell file-operation flags, held in a 16-bit signed type to match the native field
 * width.
 */
using System;

namespace GaltaVan.WinInterop.Shell
{
  [Flags]
  internal enum FILEOP_FLAGS : short
  {
    FOF_MULTIDESTFILES = 0x0001,
    FOF_CONFIRMMOUSE = 0x0002,
    FOF_SILENT = 0x0004,
    FOF_RENAMEONCOLLISION = 0x0008,
    FOF_NOCONFIRMATION = 0x0010,
    FOF_WANTMAPPINGHANDLE = 0x0020,
    FOF_ALLOWUNDO = 0x0040,
    FOF_FILESONLY = 0x0080,
    FOF_SIMPLEPROGRESS = 0x0100,
    FOF_NOCONFIRMMKDIR = 0x0200,
    FOF_NOERRORUI = 0x0400,
    FOF_NOCOPYSECURITYATTRIBS = 0x0800,
    FOF_NORECURSION = 0x1000,
    FOF_NO_CONNECTED_ELEMENTS = 0x2000,
    FOF_WANTNUKEWARNING = 0x4000,
    /// <summary>
    /// 0x8000 is beyond short's range, so the unchecked cast keeps the bit pattern as a negative
    /// value.
    /// </summary>
    FOF_NORECURSEREPARSE = unchecked((short)0x8000)
  }
}
