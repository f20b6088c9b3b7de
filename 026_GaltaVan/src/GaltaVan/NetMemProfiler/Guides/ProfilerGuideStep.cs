using GaltaVan.Presenters;

using ImageSource = System.Windows.Media.ImageSource;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// One step of a profiler guide: its caption, the description of what to do, and the message
    /// telling what clicking the step does.
    /// </summary>
    public class ProfilerGuideStep
    {
        /// <summary>
        /// A step with a caption only: description and click message are FormattedText.Empty, and
        /// there is no image.
        /// </summary>
        public ProfilerGuideStep(string text)
            : this(text, FormattedText.Empty, FormattedText.Empty, null)
        {
        }

        public ProfilerGuideStep(string text, string description, string clickMessage)
            : this(text, description, clickMessage, null)
        {
        }

        /// <summary>
        /// Plain strings are wrapped with FormattedText.FromPlain; every overload ends in the last
        /// constructor.
        /// </summary>
        public ProfilerGuideStep(string text, string description, string clickMessage, ImageSource image)
            : this(text, FormattedText.FromPlain(description), FormattedText.FromPlain(clickMessage), image)
        {
        }

        public ProfilerGuideStep(string text, FormattedText description, FormattedText clickMessage)
            : this(text, description, clickMessage, null)
        {
        }

        /// <summary>
        /// The values are stored as given, and none of them is checked for null.
        /// </summary>
        public ProfilerGuideStep(string text, FormattedText description, FormattedText clickMessage, ImageSource image)
        {
            this.Text = text;
            this.Description = description;
            this.ClickMessage = clickMessage;
            this.Image = image;
        }

        public string Text { get; }

        public FormattedText Description { get; }

        public FormattedText ClickMessage { get; }

        public ImageSource Image { get; }
    }
}
