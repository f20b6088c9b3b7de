namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The text shown for a command while its state matches <see cref="State"/>; a template
    /// without a state is the default one.
    /// </summary>
    public class UiCommandDataTemplate
    {
        public UiCommandDataTemplate(string text)
            : this(text, null)
        {
        }

        public UiCommandDataTemplate(string text, UiCommandDataState state)
        {
            this.Text = text;
            this.State = state;
        }

        public string Text { get; private set; }

        public UiCommandDataState State { get; private set; }
    }
}
