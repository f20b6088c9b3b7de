/*
 * Holds the shared, immutable metadata of a real-time item (a series or a group): its owning
 * factory, keys, names, color choice, numeric scaling, value type and default drawing. There are
 * two ways to build it: one copies a mutable data object field by field, and the other takes
 * explicit arguments. Both validate the required values, fall back to Name when no long name is
 * given, default the display format to "N0" and fill in presentation defaults from
 * RealTimeSeriesCommon. Only the data path lets the caller override the presentation type and
 * style.
 */
using System;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeItemDescription
    {
        protected RealTimeItemDescription( RealTimeItemDescriptionData data )
        {
            // The data path only requires CategoryKey to be non-null, while the argument path
            // below also rejects an empty category key.
            ArgumentChecker.NotNull(data,nameof(data));
            ArgumentChecker.NotNull(data.Factory, "Factory");
            ArgumentChecker.NotNull(data.CategoryKey, "CategoryKey");
            ArgumentChecker.NotNullOrEmpty(data.ItemKey, "ItemKey");
            ArgumentChecker.NotNullOrEmpty(data.Name, "Name");
            this.Factory = data.Factory;
            this.ItemKey = data.ItemKey;
            this.CategoryKey = data.CategoryKey;
            this.ColorPaletteKey = data.ColorPaletteKey;
            this.DefaultColorIndex = data.DefaultColorIndex;
            this.Name = data.Name;
            this.NamePerTimeUnit = data.NamePerTimeUnit;
            // A null, empty or whitespace long name falls back to Name, so LongName is never null
            // or empty.
            this.LongName = !string.IsNullOrWhiteSpace(data.LongName) ? data.LongName : data.Name;
            this.AllowedPrefix = data.NumericScaling;
            this.ValueType = data.ValueType;
            this.HasDiscreteData = data.HasDiscreteData;
            this.HasContinuousData = data.HasContinuousData;
            this.DefaultPresentationType = data.DefaultPresentationType;
            this.DefaultPresentationStyle = data.DefaultPresentationStyle;
            // When no presentation type is given, the type is derived from ValueType and the style
            // is reset to None. Any style supplied in the data is therefore dropped and recomputed
            // in the next step to match the derived type.
            if (data.DefaultPresentationType == SeriesPresentationType.None)
            {
                this.DefaultPresentationType = RealTimeSeriesCommon.GetDefaultPresentationType(this.ValueType);
                this.DefaultPresentationStyle = ValueSeriesPresentationStyle.None;
            }

            // This is also reached when a type was supplied without a style. The style then comes
            // from the type and the continuous/discrete flags, which is why those flags are
            // assigned earlier.
            if (this.DefaultPresentationStyle == ValueSeriesPresentationStyle.None)
            {
                this.DefaultPresentationStyle =
                    RealTimeSeriesCommon.GetDefaultStyle(this.DefaultPresentationType, this.HasContinuousData,
                        this.HasDiscreteData);
            }

            // "N0" is the standard .NET numeric format: group separators and no decimals.
            this.DisplayFormat = data.DisplayFormat ?? "N0";
            this.MatchingProfilerSeries = data.MatchingProfilerSeries;
        }
        
        /// <summary>
        /// This path offers no presentation override, so type and style are always derived from
        /// valueType and the two data flags.
        /// </summary>
        protected RealTimeItemDescription(RealTimeSeriesFactory factory, string seriesKey, string categoryKey,
            string name, string longName, string colorPaletteKey,
            string namePerTimeUnit = null,
            NumericScaling allowedPrefix = NumericScaling.Normal, SeriesValueType valueType = SeriesValueType.Unknown,
            bool hasContinuosData = true, bool hasDiscreteData = false,
            int? defaultColorIndex = null, string displayFormat = null, FullRealTimeItemKey matchingProfilerSeries = default(FullRealTimeItemKey))
        {
            ArgumentChecker.NotNull(factory, "factory");
            ArgumentChecker.NotNullOrEmpty(categoryKey, "categoryKey");
            ArgumentChecker.NotNullOrEmpty(seriesKey,"seriesKey");
            ArgumentChecker.NotNullOrEmpty(name, "name");
            this.Factory = factory;
            this.ItemKey = seriesKey;
            this.CategoryKey = categoryKey;
            this.ColorPaletteKey = colorPaletteKey;
            this.DefaultColorIndex = defaultColorIndex;
            this.Name = name;
            this.NamePerTimeUnit = namePerTimeUnit;
            this.LongName = !string.IsNullOrWhiteSpace(longName) ? longName : name;
            this.AllowedPrefix = allowedPrefix;
            this.ValueType = valueType;
            
            this.HasContinuousData = hasContinuosData;
            this.HasDiscreteData = hasDiscreteData;
            // The type must be set before the style, because the style is computed from it.
            this.DefaultPresentationType = RealTimeSeriesCommon.GetDefaultPresentationType(this.ValueType);
            this.DefaultPresentationStyle = RealTimeSeriesCommon.GetDefaultStyle(this.DefaultPresentationType, hasContinuosData, hasDiscreteData);
            this.DisplayFormat = displayFormat ?? "N0";
            this.MatchingProfilerSeries = matchingProfilerSeries;
        }

        /// <summary>
        /// Built anew on each access from the factory's Id and ItemKey, pairing the item key with
        /// the factory that owns it.
        /// </summary>
        public FullRealTimeItemKey FullItemKey => new FullRealTimeItemKey(this.Factory.Id, this.ItemKey);

        public RealTimeSeriesFactory Factory { get; }
        public string ItemKey { get; }
        public string ColorPaletteKey { get; }
        public int? DefaultColorIndex { get; }
        public string Name { get; }
        /// <summary>
        /// E.g. for allocation rate, we need to know the full name. 
        /// Allocation rate for allocations per second, must be formatted as Allocation rate (1/s)
        /// Allocation rate for KB/s must be formatted as Allocation rate (KB/s)
        /// </summary>
        public string NamePerTimeUnit { get; }
        public string LongName { get; }
        public string CategoryKey { get; }
        public NumericScaling AllowedPrefix { get; }
        public SeriesValueType ValueType { get; }
        public string DisplayFormat { get; }
        public bool HasDiscreteData { get; }
        public bool HasContinuousData{ get; }
        public SeriesPresentationType DefaultPresentationType { get; }
        public ValueSeriesPresentationStyle DefaultPresentationStyle { get; }

        public FullRealTimeItemKey MatchingProfilerSeries { get; }
    }
    
    /// <summary>
    /// Mutable carrier for the data-based constructor. Fields left unset keep their defaults, and a
    /// DefaultPresentationType set to None asks the constructor to derive both type and style.
    /// </summary>
    public class RealTimeItemDescriptionData
    {
        public RealTimeSeriesFactory Factory;
        public string ItemKey;
        public string ColorPaletteKey;
        public int? DefaultColorIndex;
        public string Name;
        public string LongName;
        /// <summary>
        /// E.g. for allocation rate, we need to know the full name. 
        /// Allocation rate for allocations per second, must be formatted as Allocation rate (1/s)
        /// Allocation rate for KB/s must be formatted as Allocation rate (KB/s)
        /// </summary>
        public string NamePerTimeUnit;
        public string CategoryKey;
        /// <summary>
        /// Copied into AllowedPrefix on the description.
        /// </summary>
        public NumericScaling NumericScaling;
        public SeriesValueType ValueType;
        /// <summary>
        /// Defaults to true, matching the hasContinuosData default of the argument-based
        /// constructor.
        /// </summary>
        public bool HasContinuousData = true;
        public string DisplayFormat;
        public bool HasDiscreteData;
        public SeriesPresentationType DefaultPresentationType;
        public ValueSeriesPresentationStyle DefaultPresentationStyle;
        public FullRealTimeItemKey MatchingProfilerSeries;
    }
}
