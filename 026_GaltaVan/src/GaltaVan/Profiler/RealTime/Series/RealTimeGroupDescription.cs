/*
 * Describes a group of real-time series. It extends the common item description with a flag for
 * whether all series may be included, and it hands out a color scale built from a base color.
 */
using System.Windows.Media;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeGroupDescription : RealTimeItemDescription
    {
        /// <summary>
        /// Neither argument-based constructor takes a per-time-unit name, so both pass null for it
        /// to the base.
        /// </summary>
        public RealTimeGroupDescription(RealTimeSeriesFactory factory, string seriesKey, string categoryKey,
            string name, string longName, string colorPaletteKey,
            bool canIncludeAllSeries, NumericScaling allowedPrefix = NumericScaling.Normal,
            SeriesValueType valueType = SeriesValueType.Unknown,
            bool hasContinuosData = true, bool hasDiscreteData = false,
            int? defaultColorIndex = null) 
            : base(factory, seriesKey, categoryKey, name, longName, colorPaletteKey, null, allowedPrefix, valueType,
                hasContinuosData, hasDiscreteData, defaultColorIndex)
        {
            this.CanIncludeAllSeries = canIncludeAllSeries;
        }

        /// <summary>
        /// No long name is passed, so the base falls back to Name for LongName.
        /// </summary>
        public RealTimeGroupDescription(RealTimeSeriesFactory factory, string seriesKey, string categoryKey, 
            string name,  string colorPaletteKey,
            bool canIncludeAllSeries, NumericScaling allowedPrefix = NumericScaling.Normal, SeriesValueType valueType = SeriesValueType.Unknown,
            bool hasContinuosData = true, bool hasDiscreteData = false,
            int? defaultColorIndex = null)
            : base(factory, seriesKey, categoryKey, name, null, colorPaletteKey, null, allowedPrefix, valueType,
                hasContinuosData, hasDiscreteData, defaultColorIndex)
        {
            this.CanIncludeAllSeries = canIncludeAllSeries;
        }

        public RealTimeGroupDescription( RealTimeGroupDescriptionData data) : base(data)
        {
            this.CanIncludeAllSeries = data.CanIncludeAllSeries;
        }

        public bool CanIncludeAllSeries { get; }

        /// <summary>
        /// Each call builds a new six-step scale from baseColor, and the registered ColorPaletteKey
        /// plays no part in it.
        /// </summary>
        public RealTimeColorPalette GetColorPalette( Color baseColor)
        {
            return new RealTimeColorScalePalette(baseColor,6);
        }
    }
    


    public class RealTimeGroupDescriptionData : RealTimeItemDescriptionData
    {
        /// <summary>
        /// The data-based constructor copies this into CanIncludeAllSeries.
        /// </summary>
        public bool CanIncludeAllSeries;
    }
}
