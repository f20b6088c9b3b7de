using System;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using Forms = System.Windows.Forms;

namespace GaltaVan.Services
{
    /// <summary>
    /// Shows the Windows Forms folder browser, owned by the window that the dialog services find
    /// (the view it is attached to, else FallbackOwner).
    /// </summary>
    public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
    {
        /// <summary>
        /// A call with no arguments binds here and leaves FallbackOwner null.
        /// </summary>
        public FolderBrowserDialogService() { }

        public FolderBrowserDialogService(Window fallbackOwner = null)
        {
            FallbackOwner = fallbackOwner;
        }

        internal Window FallbackOwner { get; set; }

        public string StartPath { get; set; }

        public string ResultPath { get; private set; }

        public bool ShowDialog()
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = StartPath;

                // The begin and end calls are paired in a finally, so EndShowDialog runs even if
                // showing fails.
                DialogServices.BeginShowDialog();
                try
                {
                    bool releaseHwnd;
                    IntPtr hWnd = DialogServices.GetOwnerHwnd(null, AssociatedObject, FallbackOwner, out releaseHwnd);
                    try
                    {
                        if (dialog.ShowDialog(new Win32Window(hWnd)) != Forms.DialogResult.OK)
                            return false;
                    }
                    finally
                    {
                        // The owner handle is released only when GetOwnerHwnd reports that it must
                        // be.
                        if (releaseHwnd)
                            DialogServices.ReleaseOwnerHwnd(hWnd);
                    }
                }
                finally
                {
                    DialogServices.EndShowDialog();
                }

                // ResultPath changes only on OK; on cancel it keeps its previous value.
                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
