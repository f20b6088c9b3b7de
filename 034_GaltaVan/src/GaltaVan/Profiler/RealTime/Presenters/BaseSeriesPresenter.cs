/*
 * Enumerations for presenting real-time series: how several series combine (separate, summed or as
 * a delta), which form is shown (raw values, windowed or interval aggregates, accumulations,
 * scatter, line, bar and timeline forms), and the drawing style.
 */
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public enum SeriesCombination
    {
        Separate,
        Sum,
        Delta
    }

    public enum SeriesPresentationType
    {
        /// <summary>
        /// None is explicitly zero, so an uninitialized field of this type reads as no
        /// presentation.
        /// </summary>
        None = 0,

        Value,
        AveragingWindow,
        AccumulatedOverInterval,
        MinOverInterval,
        MaxOverInterval,
        MinMaxOverInterval,
        Accumulated,
        TotalAccumulated,
        Text,
        Discrete,
        TimeDifference,
        DeltaAccumulation,
        Averaging,
        IntervalCount,
        TimeValueScatter,
        TimeValueLine,
        TimeValueBar,
        TimeLine,
        Plot,
        Markers,
    }

    public enum ValueSeriesPresentationStyle
    {
        None = 0,
        Continuous,
        Discrete,
        ContinuousAndDiscrete,
        Bar,
        Mountain,
        EventLine
    }

}
