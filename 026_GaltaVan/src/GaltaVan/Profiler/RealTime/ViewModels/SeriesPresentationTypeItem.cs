using System;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Settings item for a series presentation type.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class SeriesPresentationTypeItem : RealTimeIconAndTextItem
    {
        /// <summary>
        /// Text and Description are worked out from Type on every read, so this item stores only
        /// the type, the icon and the enabled flag.
        /// </summary>
        internal SeriesPresentationTypeItem(
            RealTimeSeriesIconInfo iconInfo,
            Presenters.SeriesPresentationType type,
            bool isEnabled
        )
        {
            this.IconInfo = iconInfo;
            this.Type = type;
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public override string Text => RealTimeSeriesCommon.GetSeriesPresentationTypeName(this.Type);

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description => RealTimeSeriesCommon.GetSeriesPresentationTypeDescription(this.Type);

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public Presenters.SeriesPresentationType Type { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is allowed to be disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; }
    }
}
