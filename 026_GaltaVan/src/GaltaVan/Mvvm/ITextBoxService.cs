/*
 * Text box abstraction that can scroll to a line or show text at a line.
 */
#region Using Directives


#endregion

namespace GaltaVan.Mvvm
{
    public interface ITextBoxService
    {
        void ScrollToLine(int lineNumber);

        void ShowText(string text, int lineNumber);
    }
}
