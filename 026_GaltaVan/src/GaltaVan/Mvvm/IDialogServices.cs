using System.Windows;

using DevExpress.Mvvm;
using GaltaVan.Presenters;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The dialogs a view model or presenter may show: view model dialogs, file dialogs and
    /// messages, owned by the window of the view.
    /// </summary>
    public interface IDialogServices
    {
        IMessageBoxService MessageBoxService { get; }

        IFolderBrowserDialogService FolderBrowserService { get; }

        bool? ShowDialog(string title, object viewModel);

        string ShowFileOpenDialog(FileDialogSettings settings);

        string ShowFileSaveDialog(string fileName, bool overwritePrompt, FileDialogSettings settings);

        MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon);

        OptionalDialogResult2 ShowOptionalMessage(string messageId, FormattedText text, string caption, MessageButton buttons, MessageIcon icon, MessageResult defaultResult);
    }
}
