/*
 * Shows a DevExpress message box for view models, converting the DevExpress.Mvvm button, icon and
 * default-result values to WPF enums and the answer back. DialogServices.GetOwner picks the owner
 * from AssociatedObject and FallbackOwner, and ShowDialogWithOwner wraps the call.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using System.Windows;

namespace GaltaVan.Services
{
    public class MessageBoxService : ViewServiceBase, IMessageBoxService
    {
        public MessageBoxService() { }

        public MessageBoxService(Window fallbackOwner)
        {
            FallbackOwner = fallbackOwner;
        }

        /// <summary>
        /// Set only by the constructor or from inside the assembly, and passed to GetOwner next to
        /// AssociatedObject.
        /// </summary>
        internal Window FallbackOwner { get; set; }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
        {
            return DialogServices.ShowDialogWithOwner(DialogServices.GetOwner(null, AssociatedObject, FallbackOwner),
                o => MessageBoxEnumsConverter.ToMessageResult(
                    DXMessageBox.Show(o, messageBoxText, caption,
                        MessageBoxEnumsConverter.ToMessageBoxButton(button),
                        MessageBoxEnumsConverter.ToMessageBoxImage(icon),
                        MessageBoxEnumsConverter.ToMessageBoxResult(defaultResult),
                        MessageBoxOptions.None,
                        FloatingMode.Window)));
        }
    }
}
