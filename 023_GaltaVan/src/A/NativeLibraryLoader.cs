/*
 * Loads the profiler's native libraries into the process once. d3dcompiler_47 is tried first from
 * the operating system and then from the profiler's native folder. VistaHelper is loaded from that
 * folder only when VistaTools.IsVista reports true. Each failure is logged with its Win32 error
 * code and nothing is thrown, so callers go on even if a library is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.WinInterop.Kernel;

namespace A
{
    /// <summary>
    /// Loads the native libraries used by the profiler.
    /// </summary>
    internal static class NativeLibraryLoader
    {
        /// <summary>
        /// Set at the end of EnsureNativeLibrariesLoaded whether or not each load succeeded. After
        /// the first call, any later call returns at once and does not retry a failed library.
        /// </summary>
        static bool nativeLibrarysInitialized;
        static readonly GaltaVan.Diagnostics.ILogger logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("-GaltaVan.Profiler.NativeLibraries");

        internal static void EnsureNativeLibrariesLoaded()
        {
            if (nativeLibrarysInitialized)
                return;

            logger.Info("Loading native libraries");

            string nativeBasePath = ProfilerFolders.GetNativeBasePath();

            // The bare file name leaves the search to LoadLibrary's normal DLL search order. A
            // system copy is therefore preferred, and the installed copy is only the fallback.
            if (UnsafeNativeMethods.LoadLibrary("d3dcompiler_47.dll") == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                logger.Info(string.Format(CultureInfo.InvariantCulture, "Failed to load 'd3dcompiler_47' from OS, trying with installation (Win32 error: {0})", error));

                string d3decompilerDllFileName = Path.Combine(nativeBasePath, "d3dcompiler_47.dll");
                if (UnsafeNativeMethods.LoadLibrary(d3decompilerDllFileName) == IntPtr.Zero)
                {
                    error = Marshal.GetLastWin32Error();
                    logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to load '{0}' (Win32 error: {1})", d3decompilerDllFileName, error));
                }
            }
            else
            {
                logger.Info("'d3dcompiler_47' loaded from OS.");
            }

            if (GaltaVan.VistaHelper.VistaTools.IsVista())
            {
                logger.Info("Loading VistaHelper.");
                // The name has no extension. When given a name without an extension, LoadLibrary
                // appends ".dll" to it.
                string vistaHelperFileName = Path.Combine(nativeBasePath, @"VistaHelper");
                if (UnsafeNativeMethods.LoadLibrary(vistaHelperFileName) == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to load '{0}' (Win32 error: {1})", vistaHelperFileName, error));
                }
            }

            // Reached after both attempts, including failed ones, so a failed load is not retried.
            nativeLibrarysInitialized = true;
        }
    }
}
