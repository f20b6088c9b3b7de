using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime.Series;
using System;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Represents a series category in <see cref="SelectSeriesViewModel"/>.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class CategoryItem : ObservableBase
    {
        internal CategoryItem(RealTimeSeriesCategory category)
        {
            this.Category = category;
        }

        /// <summary>
        /// Gets the series category.
        /// </summary>
        public RealTimeSeriesCategory Category { get; }

        /// <summary>
        /// Gets the category text.
        /// </summary>
        public string Text => this.Category.Name;

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// Gets the series category type as a display string.
        /// </summary>
        public string Type
        {
            get
            {
                // Any category type not listed here shows as "Unknown" instead of throwing.
                switch (this.Category.Type)
                {
                    case RealTimeSeriesCategoryType.PerformanceCounters:
                        return "Performance counters";
                    case RealTimeSeriesCategoryType.ProfilerSeries:
                        return "Profiler series";
                    default:
                        return "Unknown";
                }
            }
        }
    }
}
