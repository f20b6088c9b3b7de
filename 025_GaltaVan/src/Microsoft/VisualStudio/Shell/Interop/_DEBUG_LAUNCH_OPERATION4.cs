/*
 * Declares two extra debug launch operation values for Visual Studio.
 */
namespace Microsoft.VisualStudio.Shell.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier marks this enum as equivalent to the interop type with that GUID and name.
    /// </summary>
    [TypeIdentifier("89304C43-8901-444E-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop._DEBUG_LAUNCH_OPERATION4")]
    public enum _DEBUG_LAUNCH_OPERATION4
    {
        DLO_AppPackageDebug = 7,
        DLO_AttachToSuspendedLaunchProcess = 8
    }
}
