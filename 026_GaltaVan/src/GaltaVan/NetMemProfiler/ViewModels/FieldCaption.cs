using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A caption (or number format) shown by grid columns. The object stays the same while its
    /// Text changes, so every column bound to it follows the change.
    /// </summary>
    public sealed class FieldCaption : ObservableBase
    {
        private string text;

        public FieldCaption(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return this.text; }
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    RaisePropertyChanged(nameof(Text));
                }
            }
        }

        public override string ToString()
        {
            return this.text ?? string.Empty;
        }
    }
}
