using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// How an analysis issue link is shown: the link text with plain text after it, or text that is
    /// already formatted, and whether the link starts on a new line.
    /// </summary>
    public class IssueLinkInformation
    {
        public IssueLinkInformation(string text)
            : this(text, null)
        {
        }

        public IssueLinkInformation(string text, string additionalText)
        {
            this.Text = text;
            this.AdditionalText = additionalText ?? "";
            this.FormattedText = FormattedText.Empty;
        }

        public IssueLinkInformation(string text, bool newLine)
            : this(text, null)
        {
            this.NewLine = newLine;
        }

        public IssueLinkInformation(FormattedText formattedText, bool newLine)
        {
            this.Text = "";
            this.AdditionalText = "";
            this.FormattedText = formattedText ?? FormattedText.Empty;
            this.NewLine = newLine;
        }

        public string Text { get; }

        /// <summary>
        /// Gets the plain text shown after the link; empty when there is none.
        /// </summary>
        public string AdditionalText { get; }

        /// <summary>
        /// Gets the prebuilt text shown instead of the link; empty when the link text is used.
        /// </summary>
        public FormattedText FormattedText { get; }

        public bool NewLine { get; }
    }
}
