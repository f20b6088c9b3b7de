/*
 * Package platform of a launch; with no explicit values the members are 0 and 1, in declaration
 * order.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [TypeIdentifier("89304C43-8901-444E-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.VsAppPackagePlatform")]
    public enum VsAppPackagePlatform
    {
        APPPLAT_WindowsAppx,
        APPPLAT_WindowsPhoneXAP
    }
}
