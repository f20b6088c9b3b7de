// Stand-in for DevExpress Utils common dialogs: the dialog interfaces and result through which the MVVM file dialog services show a Windows Forms dialog.
namespace DevExpress.Utils.CommonDialogs.Internal
{
    public enum DialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }
}

namespace DevExpress.Utils.CommonDialogs
{
    using DevExpress.Utils.CommonDialogs.Internal;

    public interface ICommonDialog
    {
        DialogResult ShowDialog();
        DialogResult ShowDialog(object owner);
    }

    /// <summary>A file dialog: its settings, and the files picked.</summary>
    public interface IFileDialog : ICommonDialog
    {
        string Filter { get; set; }
        string Title { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; }
        string[] FileNames { get; }
    }
}
