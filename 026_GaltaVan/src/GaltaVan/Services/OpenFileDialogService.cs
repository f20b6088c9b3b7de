/*
 * Swaps the DevExpress open-file service's adapter for one that shows the Windows Forms
 * OpenFileDialog with a native owner handle. That handle comes from the given owner, the attached
 * element or a fallback window. Both ShowDialog overloads go through one method that wraps the
 * dialog in BeginShowDialog and EndShowDialog. The Forms result is mapped to the DevExpress
 * DialogResult.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Utils.CommonDialogs;
using DevExpress.Utils.CommonDialogs.Internal;
using System;
using System.Text;
using System.Web;
using System.Windows;
using DialogResult = DevExpress.Utils.CommonDialogs.Internal.DialogResult;
using Forms = System.Windows.Forms;

namespace GaltaVan.Services
{
    public class OpenFileDialogService : DevExpress.Mvvm.UI.OpenFileDialogService
    {
        public OpenFileDialogService(Window fallbackOwner = null)
        {
            FallbackOwner = fallbackOwner;
        }

        /// <summary>
        /// A call with no arguments binds to this overload instead of the optional-parameter one,
        /// which leaves FallbackOwner null.
        /// </summary>
        public OpenFileDialogService() { }

        internal Window FallbackOwner { get; set; }

        protected override IFileDialog CreateFileDialogAdapter()
        {
            return new DialogAdapter(this);
        }

        class DialogAdapter : OpenFileDialogService.OpenFileDialogAdapter, ICommonDialog
        {
            OpenFileDialogService service;

            public DialogAdapter(OpenFileDialogService service)
                : base(new Forms.OpenFileDialog())
            {
                this.service = service;
            }

            DialogResult ICommonDialog.ShowDialog()
            {
                return ShowDialog(null);
            }

            DialogResult ICommonDialog.ShowDialog(object owner)
            {
                return ShowDialog(owner);
            }
            DialogResult ShowDialog(object owner)
            {

                DialogServices.BeginShowDialog();
                try
                {
                    bool disposeHwnd;
                    // An owner that is not a Window is passed as null.
                    var win32OwnerWindow = DialogServices.GetOwnerHwnd(owner as Window, service.AssociatedObject, service.FallbackOwner, out disposeHwnd);
                    try
                    {
                        return OpenFileDialogService.Convert(
                            fileDialog.ShowDialog(new Win32Window(win32OwnerWindow)));
                    }
                    finally
                    {
                        // Frees only a handle that GetOwnerHwnd flagged, even if the dialog
                        // throws.
                        if (disposeHwnd)
                            DialogServices.ReleaseOwnerHwnd(win32OwnerWindow);
                    }
                }
                finally
                {
                    // Matches BeginShowDialog, so EndShowDialog runs even if getting the handle
                    // fails.
                    DialogServices.EndShowDialog();
                }
            }
        }

        private static DialogResult Convert(Forms.DialogResult result)
        {
            switch(result)
            {
                case Forms.DialogResult.OK: return DialogResult.OK;
                case Forms.DialogResult.Cancel: return DialogResult.Cancel;
                case Forms.DialogResult.Abort: return DialogResult.Abort;
                case Forms.DialogResult.Retry: return DialogResult.Retry;
                case Forms.DialogResult.Ignore: return DialogResult.Ignore;
                case Forms.DialogResult.Yes: return DialogResult.Yes;
                case Forms.DialogResult.No: return DialogResult.No;
                // None, and any value not listed, maps to None.
                default: return DialogResult.None;
            }
        }
    }
}
