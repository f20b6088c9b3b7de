using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// A combined icon and text display item for various view models.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class RealTimeIconAndTextItem : ObservableBase
    {
        /// <summary>
        /// Gets the icon description; or <c>null</c> if there is no icon.
        /// </summary>
        public RealTimeSeriesIconInfo IconInfo { get; protected set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public virtual string Text { get; }
    }
}
