using System.Windows.Media;

namespace GaltaVan.Profiler.Themes
{
    /// <summary>
    /// An image shown in the profiler's themed views (start items, image check columns).
    /// </summary>
    public class ThemedImage
    {
        public ThemedImage(ImageSource source)
        {
            this.Source = source;
        }

        /// <summary>
        /// The image of the current theme.
        /// </summary>
        public ImageSource Source { get; private set; }
    }
}
