using System.Windows;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The answer to an optional message: the button chosen, and whether the message was hidden
    /// (not shown, because the user asked not to see it again).
    /// </summary>
    public struct OptionalDialogResult2
    {
        public OptionalDialogResult2(MessageBoxResult dialogResult, bool isHidden)
        {
            this.DialogResult = dialogResult;
            this.IsHidden = isHidden;
        }

        public MessageBoxResult DialogResult { get; }

        public bool IsHidden { get; }
    }
}
