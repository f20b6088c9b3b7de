using System.Collections.Generic;
using System.Linq;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Util;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Presentation defaults shared by the series and group descriptions.
    /// </summary>
    public static class RealTimeSeriesCommon
    {
        /// <summary>
        /// Text and label series are shown as text; every other value type as its plain value.
        /// </summary>
        public static SeriesPresentationType GetDefaultPresentationType(SeriesValueType valueType)
        {
            switch (valueType)
            {
                case SeriesValueType.Text:
                case SeriesValueType.Label:
                    return SeriesPresentationType.Text;
                default:
                    return SeriesPresentationType.Value;
            }
        }

        /// <summary>
        /// Text is drawn as event lines (no axis); values as a line when the data is continuous, as
        /// separate points when it is only discrete.
        /// </summary>
        public static ValueSeriesPresentationStyle GetDefaultStyle(SeriesPresentationType presentationType, bool hasContinuousData, bool hasDiscreteData)
        {
            if (presentationType == SeriesPresentationType.Text)
                return ValueSeriesPresentationStyle.EventLine;
            if (hasContinuousData)
                return ValueSeriesPresentationStyle.Continuous;
            return hasDiscreteData ? ValueSeriesPresentationStyle.Discrete : ValueSeriesPresentationStyle.None;
        }

        public static ValueSeriesPresentationStyle GetDefaultStyle(SeriesPresentationType presentationType, RealTimeItemDescription description)
        {
            return GetDefaultStyle(presentationType, description.HasContinuousData, description.HasDiscreteData);
        }

        /// <summary>
        /// The presentation types that SeriesPresentationSettings.CreatePresentationSeries builds for the
        /// value type, the default type first. The TimeValue scatter, line and bar types are not
        /// implemented there and are only listed when <paramref name="implementedOnly"/> is false.
        /// </summary>
        public static IReadOnlyList<SeriesPresentationType> GetAvailablePresentationTypes(SeriesValueType valueType, bool implementedOnly)
        {
            var types = new List<SeriesPresentationType> { GetDefaultPresentationType(valueType) };
            switch (valueType)
            {
                case SeriesValueType.Text:
                case SeriesValueType.Label:
                    types.Add(SeriesPresentationType.TimeLine);
                    break;
                case SeriesValueType.Byte:
                case SeriesValueType.Long:
                case SeriesValueType.Double:
                case SeriesValueType.TimeValue:
                    types.Add(SeriesPresentationType.Discrete);
                    types.Add(SeriesPresentationType.TimeDifference);
                    types.Add(SeriesPresentationType.DeltaAccumulation);
                    types.Add(SeriesPresentationType.Averaging);
                    if (valueType != SeriesValueType.Byte)
                        types.Add(SeriesPresentationType.IntervalCount);
                    if (valueType == SeriesValueType.Double)
                        types.Add(SeriesPresentationType.TimeLine);
                    if (valueType == SeriesValueType.TimeValue && !implementedOnly)
                    {
                        types.Add(SeriesPresentationType.TimeValueScatter);
                        types.Add(SeriesPresentationType.TimeValueLine);
                        types.Add(SeriesPresentationType.TimeValueBar);
                    }
                    break;
                case SeriesValueType.SnapshotReference:
                case SeriesValueType.OperationValue:
                    types.Add(SeriesPresentationType.Averaging);
                    break;
            }
            return types;
        }

        public static bool IsValidPresentationType(SeriesValueType valueType, SeriesPresentationType presentationType)
        {
            return GetAvailablePresentationTypes(valueType, true).Contains(presentationType);
        }

        /// <summary>
        /// Text is drawn only as event lines; values by the kinds of data the series has, the
        /// default style first.
        /// </summary>
        public static IReadOnlyList<ValueSeriesPresentationStyle> GetAvailablePresentationStyles(SeriesPresentationType presentationType, bool hasContinuousData, bool hasDiscreteData)
        {
            var styles = new List<ValueSeriesPresentationStyle>();
            if (presentationType == SeriesPresentationType.Text)
            {
                styles.Add(ValueSeriesPresentationStyle.EventLine);
                return styles;
            }
            if (hasContinuousData)
            {
                styles.Add(ValueSeriesPresentationStyle.Continuous);
                styles.Add(ValueSeriesPresentationStyle.Bar);
                styles.Add(ValueSeriesPresentationStyle.Mountain);
            }
            if (hasDiscreteData)
                styles.Add(ValueSeriesPresentationStyle.Discrete);
            if (hasContinuousData && hasDiscreteData)
                styles.Add(ValueSeriesPresentationStyle.ContinuousAndDiscrete);
            return styles;
        }

        public static bool IsValidPresentationStyles(SeriesPresentationType presentationType, bool hasContinuousData, bool hasDiscreteData, ValueSeriesPresentationStyle style)
        {
            return GetAvailablePresentationStyles(presentationType, hasContinuousData, hasDiscreteData).Contains(style);
        }

        public static bool IsValidPresentationStyle(SeriesPresentationType presentationType, RealTimeItemDescription description, ValueSeriesPresentationStyle style)
        {
            return IsValidPresentationStyles(presentationType, description.HasContinuousData, description.HasDiscreteData, style);
        }

        /// <summary>
        /// The display name of a presentation type is its enum name; no other text for it stands
        /// in the project.
        /// </summary>
        public static string GetSeriesPresentationTypeName(SeriesPresentationType presentationType)
        {
            return presentationType.ToString();
        }

        /// <summary>
        /// No description text for the presentation types stands in the project, so there is none.
        /// </summary>
        public static string GetSeriesPresentationTypeDescription(SeriesPresentationType presentationType)
        {
            return null;
        }

        public static string GetSeriesPresentationStyleName(ValueSeriesPresentationStyle style)
        {
            return style.ToString();
        }

        /// <summary>
        /// The name of an item as its presentation shows it. Averages are per second and interval
        /// counts per accumulation interval (of the recent data when isRecent): these use
        /// namePerTimeUnit with the time unit in its {0} placeholder, "Allocations/{0}" giving
        /// "Allocations/sec" or "Allocations/10 sec" ("s" next to a current value). Averages of
        /// operations, the other presentations and items without a per-time name use the name.
        /// </summary>
        public static string GetTimeUnitText(string name, string namePerTimeUnit, RelateTimeNameType nameType,
            SeriesPresentationType presentationType, SeriesValueType valueType, AccumulationSettings accumulationSettings, bool isRecent = false)
        {
            if (string.IsNullOrEmpty(namePerTimeUnit))
                return name;

            string unit = nameType == RelateTimeNameType.CurrentValue
                ? TimeConvert.GetShortRelativeTimeName(TimeBase.SECONDS)
                : TimeConvert.GetMediumRelativeTimeName(TimeBase.SECONDS);
            switch (presentationType)
            {
                case SeriesPresentationType.Averaging:
                    if (valueType == SeriesValueType.OperationValue)
                        return name;
                    return string.Format(namePerTimeUnit, unit);
                case SeriesPresentationType.IntervalCount:
                    double interval = accumulationSettings != null
                        ? accumulationSettings.GetAccumulationIntervalProvider(isRecent).AccumulationInterval
                        : 1;
                    return string.Format(namePerTimeUnit, interval == 1 ? unit : interval.ToString("0.###") + " " + unit);
                default:
                    return name;
            }
        }
    }
}
