// Stand-in for DevExpress WPF Core: the dialog service of a view, which shows a view model's view in a modal dialog window
// and answers with the dialog command that closed it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    public class DialogService : ViewServiceBase, IDialogService
    {
        /// <summary>Whether the dialog is owned by the window of the service's element.</summary>
        public bool SetWindowOwner { get; set; } = true;

        /// <summary>The style of the dialog windows.</summary>
        public Style DialogStyle { get; set; }

        public UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, string documentType, object viewModel, object parameter, object parentViewModel)
        {
            return ShowDialog(dialogCommands, title, CreateAndInitializeView(documentType, viewModel, parameter, parentViewModel, this));
        }

        /// <summary>Shows the view modally; an accepted dialog answers with the default command, a cancelled one with the cancel command.</summary>
        protected UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, object view)
        {
            Window window = CreateDialogWindow(view);
            window.Title = title ?? string.Empty;
            bool? result = window.ShowDialog();
            List<UICommand> commands = dialogCommands?.ToList() ?? new List<UICommand>();
            if (result == true)
                return commands.FirstOrDefault(c => c.IsDefault);
            if (result == false)
                return commands.FirstOrDefault(c => c.IsCancel);
            return null;
        }

        protected virtual Window CreateDialogWindow(object view)
        {
            var window = new DXDialog
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
            if (DialogStyle != null)
                window.Style = DialogStyle;
            if (SetWindowOwner && AssociatedObject != null)
                window.Owner = Window.GetWindow(AssociatedObject);
            return window;
        }
    }
}
