namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A view model shown in a dialog window: told when the window opens and closes, and asked
    /// whether it may close.
    /// </summary>
    public interface IDialogViewModel
    {
        void OnOpen();

        void OnClosed();

        bool CanClose();
    }
}
