using GaltaVan.Profiler.RealTime.Presenters;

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
    }
}
