using System.Windows;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using Forms = System.Windows.Forms;

namespace GaltaVan.Services
{
    /// <summary>
    /// The optional message box for WPF callers: a message whose answer the user may ask to be
    /// remembered, after which the message is hidden and the remembered answer returned. Shown
    /// and stored by <see cref="global::S.OptionalMessageBox"/>.
    /// </summary>
    public static class OptionalMessageBox
    {
        public static OptionalDialogResult2 Show(string messageId, Window owner, string text, string caption,
            MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(messageId, owner, FormattedText.FromPlain(text), caption, button, icon,
                MessageBoxResult.None, MessageBoxOptions.None, FloatingMode.Window, false);
        }

        public static OptionalDialogResult2 Show(string messageId, Window owner, FormattedText text, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult,
            MessageBoxOptions options, FloatingMode floatingMode, bool showInTaskbar)
        {
            Forms.IWin32Window ownerWindow = owner != null ? new Win32Window(new WindowInteropHelper(owner)) : null;
            global::S.OptionalMessageResult result = global::S.OptionalMessageBox.Show(messageId, ownerWindow, text, caption,
                (Forms.MessageBoxButtons)button, (Forms.MessageBoxIcon)icon, GetDefaultButton(button, defaultResult));

            // The WPF results have the numbers of the Windows Forms ones they share.
            return new OptionalDialogResult2((MessageBoxResult)result.Result, result.WasStored);
        }

        private static Forms.MessageBoxDefaultButton GetDefaultButton(MessageBoxButton button, MessageBoxResult defaultResult)
        {
            bool second = (button == MessageBoxButton.OKCancel && defaultResult == MessageBoxResult.Cancel)
                || ((button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel) && defaultResult == MessageBoxResult.No);
            if (button == MessageBoxButton.YesNoCancel && defaultResult == MessageBoxResult.Cancel)
                return Forms.MessageBoxDefaultButton.Button3;
            return second ? Forms.MessageBoxDefaultButton.Button2 : Forms.MessageBoxDefaultButton.Button1;
        }
    }
}
