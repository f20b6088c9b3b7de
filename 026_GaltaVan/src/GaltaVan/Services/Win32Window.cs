/*
 * Adapts a window handle to the WinForms IWin32Window interface so WinForms dialogs can be owned
 * by a WPF or native window; the handle is read once, at construction.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace GaltaVan.Services
{
	class Win32Window : System.Windows.Forms.IWin32Window
    {
        private IntPtr handle;
        private WindowInteropHelper interopHelper;

        internal Win32Window(IntPtr hWnd)
        {
            this.handle = hWnd;
        }

        internal Win32Window(WindowInteropHelper interopHelper)
        {
            this.interopHelper = interopHelper;
            this.handle = this.interopHelper.Handle;
        }

        public IntPtr Handle { get { return this.handle; } }
    }
}
