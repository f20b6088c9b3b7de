namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The UI state (the text) shown for a command by the elements bound to it.
    /// </summary>
    public class UiCommandState
    {
        public UiCommandState()
        {
        }

        public UiCommandState(string text)
        {
            this.Text = text;
        }

        public string Text { get; set; }
    }
}
