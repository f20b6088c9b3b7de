/*
 * Sequential native layout describing an app package to launch; both strings marshal as BSTRs, and
 * the platform field selects the package kind.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("89304C43-8901-444E-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.VsAppPackageLaunchInfo")]
    public struct VsAppPackageLaunchInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string PackageMoniker;
        [MarshalAs(UnmanagedType.BStr)]
        public string AppUserModelID;
        public VsAppPackagePlatform AppPlatform;
    }
}
