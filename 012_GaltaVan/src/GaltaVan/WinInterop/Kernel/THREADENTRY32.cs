/*
 * Toolhelp thread entry; dwSize holds the struct size and th32OwnerProcessID identifies the owning
 * process.
 */
using System;

namespace GaltaVan.WinInterop.Kernel
{
  internal struct THREADENTRY32
  {
    internal Int32 dwSize;
    internal Int32 cntUsage;
    internal Int32 th32ThreadID;
    internal Int32 th32OwnerProcessID;
    internal Int32 tpBasePri;
    internal Int32 tpDeltaPri;
    internal Int32 dwFlags;
  }
}
