/*
 * Loads native DLLs into the process once. It first tries d3dcompiler_47 by bare name, then falls
 * back to the copy in the profiler's native folder. On Windows 10, Server 2016 or later it also
 * loads VistaHelper from that folder. Failures are logged with their Win32 error and never thrown.
 */
namespace GaltaVan.Profiler
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using GaltaVan.Diagnostics;
    using GaltaVan.WinInterop.Kernel;

    internal static class NativeLibraryLoader
    {
        private static bool isLoaded;

        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.NativeLibraries");

        internal static void LoadNativeLibraries()
        {
            if (isLoaded) return;
            logger.Info("Loading native libraries");

            string nativePath = ProfilerFolders.GetNativeBasePath();
            
            // A bare name lets the OS search order find a system copy first; the installation path
            // is tried only if that fails.
            var d3dCompilerModule = UnsafeNativeMethods.LoadLibrary("d3dcompiler_47.dll");
            if (d3dCompilerModule == IntPtr.Zero)
            {
                // The error is read right after the failed call, because the logging call that
                // follows could overwrite it.
                int error = Marshal.GetLastWin32Error();
                logger.Info(string.Format(CultureInfo.InvariantCulture, "Failed to load 'd3dcompiler_47' from OS, trying with installation (Win32 error: {0})", error));

                // Try to load from installation.
                string d3dcompilerPath = Path.Combine(nativePath, "d3dcompiler_47.dll");
                d3dCompilerModule = UnsafeNativeMethods.LoadLibrary(d3dcompilerPath);
                if (d3dCompilerModule == IntPtr.Zero)
                {
                    error = Marshal.GetLastWin32Error();
                    logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to load '{0}' (Win32 error: {1})", d3dcompilerPath, error));
                }
            }
            else
            {
                logger.Info("'d3dcompiler_47' loaded from OS.");
            }

            if(OSHelper.IsWindows10OrWindowsServer2016OrLater())
            {
                logger.Info("Loading VistaHelper.");

                string vistaHelperPath = Path.Combine(nativePath, "VistaHelper");
                // No extension is given, so LoadLibrary appends ".dll" to the name.
                var VistaHelperModule = UnsafeNativeMethods.LoadLibrary(vistaHelperPath);
                if (VistaHelperModule == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    logger.Error(string.Format(CultureInfo.InvariantCulture, "Failed to load '{0}' (Win32 error: {1})", vistaHelperPath, error));
                }
            }

            // This is set whether or not the loads succeeded, so failed loads are not retried on
            // later calls.
            isLoaded = true;
        }
    }
}
