/*
 * One debug target for LaunchDebugTargets4, laid out sequentially with 8-byte packing, so field
 * order and types must match the native structure exactly; inserting or reordering fields breaks
 * the call.
 */
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("89304C43-8901-444E-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.VsDebugTargetInfo4")]
    public struct VsDebugTargetInfo4
    {
        public uint dlo;
        public uint LaunchFlags;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrRemoteMachine;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrExe;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrArg;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrCurDir;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrEnv;
        public uint dwProcessId;
        /// <summary>
        /// The IntPtr value is passed through as is, so the caller owns the memory it points to and
        /// must keep it valid during the call.
        /// </summary>
        public IntPtr pStartupInfo;
        public Guid guidLaunchDebugEngine;
        /// <summary>
        /// Number of entries at pDebugEngines; the marshaler does not follow that pointer, so the
        /// count and the buffer must be kept in step by hand.
        /// </summary>
        public uint dwDebugEngineCount;
        public IntPtr pDebugEngines;
        public Guid guidPortSupplier;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrPortName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bstrOptions;
        public int fSendToOutputWindow;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnknown;
        public Guid guidProcessLanguage;
        public VsAppPackageLaunchInfo AppPackageLaunchInfo;
        [MarshalAs(UnmanagedType.Interface)]
        public IVsHierarchy project;
    }
}
