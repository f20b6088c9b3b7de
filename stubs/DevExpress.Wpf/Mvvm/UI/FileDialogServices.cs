// Stand-in for DevExpress MVVM UI: open/save file dialog services that show a Windows Forms file dialog through an adapter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Utils.CommonDialogs;
using DevExpress.Utils.CommonDialogs.Internal;
using Forms = System.Windows.Forms;

namespace DevExpress.Mvvm.UI
{
    /// <summary>A picked file.</summary>
    sealed class FileInfoWrapper : IFileInfo
    {
        readonly FileInfo info;

        public FileInfoWrapper(string path)
        {
            info = new FileInfo(path);
        }

        public string Name => info.Name;
        public string DirectoryName => info.DirectoryName;
    }

    public abstract class FileDialogServiceBase : ServiceBase
    {
        /// <summary>Wraps a Windows Forms file dialog; ShowDialog shows it and maps its result.</summary>
        public abstract class FileDialogAdapter : IFileDialog
        {
            protected readonly Forms.FileDialog fileDialog;

            protected FileDialogAdapter(Forms.FileDialog fileDialog)
            {
                this.fileDialog = fileDialog;
            }

            public string Filter { get { return fileDialog.Filter; } set { fileDialog.Filter = value; } }
            public string Title { get { return fileDialog.Title; } set { fileDialog.Title = value; } }
            public string InitialDirectory { get { return fileDialog.InitialDirectory; } set { fileDialog.InitialDirectory = value; } }
            public string FileName => fileDialog.FileName;
            public string[] FileNames => fileDialog.FileNames;

            public DialogResult ShowDialog()
            {
                return ShowDialog(null);
            }

            public DialogResult ShowDialog(object owner)
            {
                return (DialogResult)(int)fileDialog.ShowDialog(owner as Forms.IWin32Window);
            }
        }

        IFileDialog dialog;
        List<IFileInfo> files = new List<IFileInfo>();

        protected abstract IFileDialog CreateFileDialogAdapter();

        IFileDialog Dialog => dialog ?? (dialog = CreateFileDialogAdapter());

        public string Filter { get; set; }
        public string Title { get; set; }

        public IFileInfo File => files.FirstOrDefault();
        public IEnumerable<IFileInfo> Files => files;

        public bool ShowDialog(string directoryName = null)
        {
            IFileDialog d = Dialog;
            d.InitialDirectory = directoryName;
            d.Filter = Filter ?? string.Empty;
            d.Title = Title ?? string.Empty;
            if (d.ShowDialog() != DialogResult.OK)
                return false;
            files = (d.FileNames.Length > 0 ? d.FileNames : new[] { d.FileName }).Select(f => (IFileInfo)new FileInfoWrapper(f)).ToList();
            return true;
        }
    }

    public class OpenFileDialogService : FileDialogServiceBase, IOpenFileDialogService
    {
        public class OpenFileDialogAdapter : FileDialogAdapter
        {
            public OpenFileDialogAdapter(Forms.OpenFileDialog fileDialog) : base(fileDialog) { }
        }

        protected override IFileDialog CreateFileDialogAdapter()
        {
            return new OpenFileDialogAdapter(new Forms.OpenFileDialog());
        }
    }

    public class SaveFileDialogService : FileDialogServiceBase, ISaveFileDialogService
    {
        public class SaveFileDialogAdapter : FileDialogAdapter
        {
            public SaveFileDialogAdapter(Forms.SaveFileDialog fileDialog) : base(fileDialog) { }
        }

        protected override IFileDialog CreateFileDialogAdapter()
        {
            return new SaveFileDialogAdapter(new Forms.SaveFileDialog());
        }
    }
}
