/*
 * Declares the COM interface that launches a batch of debug targets and writes back one launch
 * result per target.
 */
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport, TypeIdentifier, Guid("8548668A-F63A-46BB-A3BD-5D053229820A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsDebugger4
    {
        /// <summary>
        /// SizeParamIndex = 0 makes DebugTargetCount the marshaled length of both arrays, so the
        /// results array should be sized to match the targets.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void LaunchDebugTargets4([In] uint DebugTargetCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0), In] VsDebugTargetInfo4[] pDebugTargets, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0), Out] VsDebugTargetProcessInfo[] pLaunchResults);
    }
}
