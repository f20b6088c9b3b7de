/*
 * Static P/Invoke declaration into the native ProfilerCallBack library; the class cannot be
 * instantiated.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ServiceProcess;
using GaltaVan.Util;

namespace ProfilerUi
{
    /// <summary>
    ///    Native profiler calls
    /// </summary>
    internal sealed class NativeProfilerMethods
    {
        /// <summary>
        /// Both StringBuilders are passed as writable UTF-16 buffers, so callers must size their
        /// capacity; the return is a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "GetRegName")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetRegName
                     ([MarshalAs(UnmanagedType.LPWStr)] StringBuilder Version,
                     [MarshalAs(UnmanagedType.LPWStr)] StringBuilder sz_path,
                     out int version_length, out int result, out int Reg_Exist);
        private NativeProfilerMethods() { }
    }
}
