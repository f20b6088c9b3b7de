/*
 * Per-target launch result written into the pLaunchResults array of LaunchDebugTargets4, holding
 * the started process ID and its creation time as a FILETIME.
 */
using Microsoft.VisualStudio.OLE.Interop;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("2D19180A-E07A-4AB3-8E9A-D71A217CEC78", "Microsoft.VisualStudio.Shell.Interop.VsDebugTargetProcessInfo")]
    public struct VsDebugTargetProcessInfo
    {
        public uint dwProcessId;
        public FILETIME creationTime;
    }
}
