namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The caption, filter and default extension of a file open or save dialog.
    /// </summary>
    public class FileDialogSettings
    {
        public string Caption { get; set; }

        public string Filter { get; set; }

        public string DefaultExt { get; set; }
    }
}
