/*
 * Declares a COM interface that hands a pane a service provider; PreserveSig returns the HRESULT
 * as an int instead of turning failures into exceptions.
 */
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), GuidAttribute("D5083078-66C7-4047-B101-62A5F7997EC5"), TypeIdentifier]
    public interface IVsUIElementPane
    {
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        int SetUIElementSite([MarshalAs(UnmanagedType.Interface), In] Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSP);
    }
}
