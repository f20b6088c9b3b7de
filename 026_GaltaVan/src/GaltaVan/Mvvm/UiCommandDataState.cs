namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The command state value for which a <see cref="UiCommandDataTemplate"/> applies.
    /// </summary>
    public class UiCommandDataState
    {
        public UiCommandDataState(bool value)
        {
            this.Value = value;
        }

        public bool Value { get; private set; }
    }
}
