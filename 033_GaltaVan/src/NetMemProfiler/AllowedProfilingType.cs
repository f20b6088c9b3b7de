/*
 * Flags enum of profiling target kinds; each member is a distinct power of two, so values combine
 * with bitwise OR.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
    [Flags]
    public enum AllowedProfilingType
    {
        Application = 1,
        ASP = 2,
        WpfBrowserApp = 4,
        Silverlight = 8,
        Service = 16,
        VisualStudio = 32,
        ApiAttach = 64,
        DbgAttach = 128,
        WinStoreApp = 256,
        UnitTest = 512,
        None = 1024
    }
}
