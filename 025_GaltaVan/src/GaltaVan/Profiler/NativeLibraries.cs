/*
 * Loads native DLLs from the profiler's native folder once per process: D3DX9_43 always, and
 * VistaHelper only when VistaTools.IsReallyVista returns true. A failed load is logged with its
 * Win32 error code instead of being thrown. The static flag is set after both attempts whether or
 * not they succeeded, so later Init calls return at once and never retry a failed load.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

using GaltaVan.Diagnostics;
using GaltaVan.VistaHelper;

namespace GaltaVan.Profiler
{
    class NativeLibraries
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(
                                      "GaltaVan.Profiler.NativeLibraries");
        /// <summary>
        /// Static, so it is shared by every caller in the process; Init sets it only at its very
        /// end.
        /// </summary>
        private static bool s_librariesInitialized;

        [System.Runtime.InteropServices.DllImport("Kernel32",
            EntryPoint = "SetDllDirectory",
            CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool SetDllDirectory(
                                            [System.Runtime.InteropServices.MarshalAs(
                                                 System.Runtime.InteropServices.UnmanagedType.LPTStr)]
                                           string lpPathName);

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error, read right after a zero
        /// handle comes back, report the loader's own error code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32",
                    EntryPoint = "LoadLibrary", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(
                                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
                                string lpFileName);

        [System.Runtime.InteropServices.DllImport("Kernel32",
            EntryPoint = "FreeLibrary",
            CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr FreeLibrary(
                                            [System.Runtime.InteropServices.MarshalAs(
                                                 System.Runtime.InteropServices.UnmanagedType.LPTStr)]
                                           string lpFileName);


        private NativeLibraries(){}

        internal static void Init()
        {
            if( s_librariesInitialized )
                return;

            dbgLogger.Info("Loading native libraries");

            // Each library is loaded by a full path under this folder, so nothing depends on the
            // default DLL search order; LoadLibrary adds the default .dll extension when the name
            // has none.
            string basePath = ProfilerFolders.GetNativeBasePath();

            // Load D3DX first, since the Vista helper might use it
            // on Vista
            string d3dxPath = Path.Combine(basePath, "D3DX9_43");
            // The returned handle is only compared with zero; it is not stored anywhere.
            IntPtr hMod = LoadLibrary(d3dxPath);
            if( hMod == IntPtr.Zero )
            {
                dbgLogger.Error(string.Format(CultureInfo.InvariantCulture,
                                "Failed to load '{0}' (Win32 error: {1})", d3dxPath,
                                Marshal.GetLastWin32Error()));
            }

            // On systems where this check is false, VistaHelper is never loaded and nothing is
            // logged about it.
            if( VistaTools.IsReallyVista() )
            {
                string vistaHelperPath = Path.Combine(basePath, "VistaHelper");
                hMod = LoadLibrary(vistaHelperPath);
                if (hMod == IntPtr.Zero)
                {
                    dbgLogger.Error(string.Format(CultureInfo.InvariantCulture,
                                    "Failed to load '{0}' (Win32 error: {1})", vistaHelperPath,
                                    Marshal.GetLastWin32Error()));
                }
            }
            // Set even when a load failed, which turns every later call into a no-op.
            s_librariesInitialized = true;

        }
    }
}
