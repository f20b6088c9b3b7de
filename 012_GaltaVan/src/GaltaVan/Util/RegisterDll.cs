/*
 * Loads a native library by path and looks up its DllRegisterServer or DllUnregisterServer export.
 * It calls that export through a stdcall delegate, then frees the library. Success means the
 * library loaded, the export was found, and the call returned zero.
 */
using System;

using System.Runtime.InteropServices;    //  DLL

namespace GaltaVan.Util
{
    /// <summary>
    /// Summary description for RegisterDll
    /// </summary>
    public sealed class RegisterDll
    {
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string strLibraryName);

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int FreeLibrary(IntPtr hModule);

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName);

        /// <summary>
        /// Matches the parameterless exports that return a status code.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        public delegate uint DllRegUnRegAPI();

        public static Boolean RegisterDllServer(string dllPath)
        {
            return RegUnRegDllServer( dllPath, "DllRegisterServer" );
        }
        public static Boolean UnregisterDllServer(string dllPath)
        {
            return RegUnRegDllServer( dllPath, "DllUnregisterServer" );
        }


        private static Boolean RegUnRegDllServer(string dllPath, string functionName)
        {
            IntPtr hModule = System.IntPtr.Zero;
            uint   uiRetResult = 0;

            try
            {
                hModule = LoadLibrary( dllPath );
                if (hModule == System.IntPtr.Zero)
                    return false;

                IntPtr pDllEntry = System.IntPtr.Zero;

                // Export names are looked up as ANSI strings, which is the only form
                // GetProcAddress accepts.
                pDllEntry = GetProcAddress(hModule, functionName);
                if (pDllEntry == System.IntPtr.Zero)
                    return false;

                // Wraps the raw export address so managed code can invoke it with the stdcall
                // convention.
                DllRegUnRegAPI RegUnReg = 
                    (DllRegUnRegAPI)Marshal.GetDelegateForFunctionPointer(pDllEntry, typeof(DllRegUnRegAPI));

                uiRetResult = RegUnReg();
            }
            catch (Exception )
            {
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a loaded module is
                // always released.
                if (hModule != System.IntPtr.Zero)
                    FreeLibrary( hModule );
                hModule = System.IntPtr.Zero;
            }


            // Registration exports report success as 0 (S_OK); any nonzero code gives false.
            return uiRetResult==0;
        }

        /// <summary>
        /// Registers and then unregisters a fixed library path; only the unregister result is
        /// returned.
        /// </summary>
        public static Boolean Test()
        {
            bool boRet = RegisterDllServer( @"C:\SCI\Build\TAM4\Latest\Libraries\TAM4USBDeviceControl.dll" );
            boRet = UnregisterDllServer( @"C:\SCI\Build\TAM4\Latest\Libraries\TAM4USBDeviceControl.dll" );
            return boRet;
        }
    }
}
