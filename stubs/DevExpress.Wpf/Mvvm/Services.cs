// Stand-in for DevExpress MVVM: the service interfaces that view models call (message box, file and folder dialogs, dialogs, current window) and UICommand.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public enum MessageButton { OK, OKCancel, YesNoCancel, YesNo }

    public enum MessageResult { None, OK, Cancel, Yes, No }

    public enum MessageIcon { None, Error, Question, Warning, Information, Hand = Error, Stop = Error, Exclamation = Warning, Asterisk = Information }

    public interface IMessageBoxService
    {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }

    public static class MessageBoxServiceExtensions
    {
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon)
        {
            return service.Show(messageBoxText, caption, button, icon, MessageResult.None);
        }

        /// <summary>A message without a caption, with an OK button and no icon.</summary>
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText)
        {
            return service.Show(messageBoxText, string.Empty, MessageButton.OK, MessageIcon.None, MessageResult.None);
        }

        /// <summary>A message with an OK button and no icon.</summary>
        public static void Show(this IMessageBoxService service, string messageBoxText, string caption)
        {
            service.Show(messageBoxText, caption, MessageButton.OK, MessageIcon.None, MessageResult.None);
        }
    }

    /// <summary>A file picked in a file dialog.</summary>
    public interface IFileInfo
    {
        string Name { get; }
        string DirectoryName { get; }
    }

    public static class FileInfoExtensions
    {
        public static string GetFullName(this IFileInfo fileInfo)
        {
            return System.IO.Path.Combine(fileInfo.DirectoryName, fileInfo.Name);
        }

        /// <summary>The full path of the file picked, or empty when none was.</summary>
        public static string GetFullFileName(this IOpenFileDialogService service)
        {
            return service.File == null ? string.Empty : service.File.GetFullName();
        }
    }

    public interface IOpenFileDialogService
    {
        string Filter { get; set; }
        string Title { get; set; }
        /// <summary>Shows the dialog, starting in the directory when one is given.</summary>
        bool ShowDialog(string directoryName = null);
        IFileInfo File { get; }
        IEnumerable<IFileInfo> Files { get; }
    }

    public interface ISaveFileDialogService
    {
        string Filter { get; set; }
        string Title { get; set; }
        bool ShowDialog(string directoryName = null);
        IFileInfo File { get; }
    }

    public interface IFolderBrowserDialogService
    {
        string StartPath { get; set; }
        string ResultPath { get; }
        bool ShowDialog();
    }

    public interface IDialogService
    {
        UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, string documentType, object viewModel, object parameter, object parentViewModel);
    }

    public static class DialogServiceExtensions
    {
        /// <summary>Shows the view of the document type for the view model, with no parameter or parent view model.</summary>
        public static UICommand ShowDialog(this IDialogService service, IEnumerable<UICommand> dialogCommands, string title, string documentType, object viewModel)
        {
            return service.ShowDialog(dialogCommands, title, documentType, viewModel, null, null);
        }
    }

    public interface ICurrentWindowService
    {
        void Close();
    }

    /// <summary>A dialog button: caption, command and the result it stands for.</summary>
    public class UICommand : BindableBase
    {
        object id;
        object caption;
        ICommand command;
        bool isDefault;
        bool isCancel;
        object tag;

        public UICommand() { }

        public UICommand(object id, object caption, ICommand command, bool isDefault, bool isCancel, object tag = null)
        {
            this.id = id;
            this.caption = caption;
            this.command = command;
            this.isDefault = isDefault;
            this.isCancel = isCancel;
            this.tag = tag;
        }

        public object Id { get { return id; } set { SetProperty(ref id, value); } }
        public object Caption { get { return caption; } set { SetProperty(ref caption, value); } }
        public ICommand Command { get { return command; } set { SetProperty(ref command, value); } }
        public bool IsDefault { get { return isDefault; } set { SetProperty(ref isDefault, value); } }
        public bool IsCancel { get { return isCancel; } set { SetProperty(ref isCancel, value); } }
        public object Tag { get { return tag; } set { SetProperty(ref tag, value); } }

    }
}
