using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Settings item for a series presenter style.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class ValueSeriesPresentationStyleItem : RealTimeIconAndTextItem
    {
        /// <summary>
        /// Text is worked out from Style on every read, so this item stores only the style, the
        /// icon and the enabled flag.
        /// </summary>
        internal ValueSeriesPresentationStyleItem(
            RealTimeSeriesIconInfo iconInfo,
            Presenters.ValueSeriesPresentationStyle style,
            bool isEnabled)
        {
            this.IconInfo = iconInfo;
            this.Style = style;
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public override string Text => RealTimeSeriesCommon.GetSeriesPresentationStyleName(this.Style);

        /// <summary>
        /// Gets the style.
        /// </summary>
        public Presenters.ValueSeriesPresentationStyle Style { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is allowed to be disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; }
    }
}
