using DevExpress.Mvvm;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The short forms of the <see cref="IDialogServices"/> calls: a dialog without a title, and a
    /// message with the DevExpress button and icon kinds, shown by the message box service.
    /// </summary>
    public static class DialogServicesExtensions
    {
        public static bool? ShowDialog(this IDialogServices dialogServices, object viewModel)
        {
            return dialogServices.ShowDialog(null, viewModel);
        }

        public static MessageResult ShowMessage(this IDialogServices dialogServices, string text, string caption, MessageButton buttons, MessageIcon icon)
        {
            return dialogServices.MessageBoxService.ShowMessage(text, caption, buttons, icon);
        }

        public static MessageResult ShowMessage(this IDialogServices dialogServices, string text, MessageButton buttons, MessageIcon icon)
        {
            return dialogServices.ShowMessage(text, string.Empty, buttons, icon);
        }
    }
}
