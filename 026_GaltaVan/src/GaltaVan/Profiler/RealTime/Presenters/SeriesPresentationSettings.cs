/*
 * Turns a list of raw real-time series into the single series a chart shows.
 * SeriesPresentationSettings bundles the presentation type, the accumulation settings, the time
 * offsets and the recent and discrete flags. RealTimePresentationSeriesFactory reads these to
 * choose a wrapper, first by presentation type and then by value type, and passes the result
 * through ApplyTimeOffset. Derived wrappers come from a cache held by the factory instance, so
 * repeated calls with the same base series and settings can return the same object. Any
 * combination the switches do not handle yields null.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class SeriesPresentationSettings
    {
        /// <summary>
        /// Reads the presentation type and accumulation settings from the view model once, at
        /// construction, while the offsets and both flags come from the caller.
        /// </summary>
        public SeriesPresentationSettings( RealTimeSeriesViewModel seriesVM, SeriesTimeOffsets timeOffsets, bool isRecent, bool isDiscrete )
        {
            this.PresentationType = seriesVM.PresentationType;
            this.AccumulationSettings = seriesVM.AccumulationSettings;
            this.TimeOffsets = timeOffsets;
            this.IsRecent = isRecent;
            this.IsDiscrete = isDiscrete;
        }

        public SeriesPresentationSettings( SeriesPresentationType presentationType, AccumulationSettings accumulationSettings, SeriesTimeOffsets timeOffsets, bool isRecent, bool isDiscrete )
        {
            this.PresentationType = presentationType;
            this.AccumulationSettings = accumulationSettings;
            this.TimeOffsets = timeOffsets;
            this.IsRecent = isRecent;
            this.IsDiscrete = isDiscrete;
        }

        public SeriesPresentationType PresentationType { get; set; }

        public AccumulationSettings AccumulationSettings { get; set; } 

        public SeriesTimeOffsets TimeOffsets { get; }

        public bool IsRecent { get; }

        public bool IsDiscrete { get; }

        /// <summary>
        /// True for Discrete, TimeDifference, DeltaAccumulation and TimeLine, and false for every
        /// other type, such as Averaging or IntervalCount. The constructors do not use this method:
        /// IsDiscrete is whatever the caller passes.
        /// </summary>
        public static bool HasDiscretePresentation( SeriesPresentationType presentationType )
        {
            return presentationType == SeriesPresentationType.Discrete || presentationType == SeriesPresentationType.TimeDifference
                || presentationType == SeriesPresentationType.DeltaAccumulation
                || presentationType == SeriesPresentationType.TimeLine;
        }

    }

    public class RealTimePresentationSeriesFactory
    {
        /// <summary>
        /// Wrappers are matched by the base series instance and by settings, so two factories never
        /// share derived series through this field.
        /// </summary>
        private RealTimeSeriesCache cache = new RealTimeSeriesCache();

        public RealTimePresentationSeriesFactory()
        {
        }



        /// <summary>
        /// Returns null for an empty list, and also for more than one input series, since every
        /// branch acts only when the count is one. It also returns null for value types or element
        /// types a branch does not recognise. For example, IntervalCount with a Byte description
        /// has no case and gives null.
        /// </summary>
        public RealTimeSeries CreatePresentationSeries( IList<RealTimeSeries> series, RealTimeSeriesDescription description, SeriesPresentationSettings settings )
        {
            if( series.Count == 0 )
                return null;

            RealTimeSeries presentationSeries = null;
            bool applyTimeOffset = true;
            switch( settings.PresentationType )
            {
                case SeriesPresentationType.Discrete:
                case SeriesPresentationType.TimeDifference:
                case SeriesPresentationType.DeltaAccumulation:
                    switch( description.ValueType )
                    {
                        // Numeric inputs are shown as they are, but only when the series is a
                        // TimedRealTimeSeries<double>. Otherwise the `as` cast leaves null. AddRef
                        // takes the reference that the Release after offsetting gives back.
                        case SeriesValueType.Byte:
                        case SeriesValueType.Long:
                        case SeriesValueType.Double:
                            if( series.Count == 1 )
                            {
                                presentationSeries = series[0] as TimedRealTimeSeries<double>;
                                presentationSeries?.AddRef();
                            }
                            break;
                        // A TimeValue series is wrapped in a delta-accumulation series for all
                        // three of these presentation types. TimeDifference then differs from the
                        // others only by the origin subtraction requested in ApplyTimeOffset.
                        case SeriesValueType.TimeValue:
                            if( series.Count == 1 )
                            {
                                if( series[0] is TimedRealTimeSeries<double> timedSeries )
                                {
                                    // The cache key here is only the base buffer, so each base
                                    // series gets one shared DeltaAccumulationSeries.
                                    presentationSeries = cache.LookupBuffer<DeltaAccumulationSeries>( accumulationSeries => accumulationSeries.BaseBuffer == timedSeries, () => new DeltaAccumulationSeries( timedSeries ) );
                                }
                                else if( series[0] is TimedRealTimeSeries<TimeValue> timeSeries2 )
                                {
                                    presentationSeries = cache.LookupBuffer<TimeValueDeltaAccumulationSeries>( accumulationSeries => accumulationSeries.BaseBuffer == timeSeries2, () => new TimeValueDeltaAccumulationSeries( timeSeries2 ) );
                                }
                            }
                            break;
                    }
                    break;
                case SeriesPresentationType.Averaging:
                    // The averaging window depends on IsRecent. It is part of each cache key
                    // below, so the same base series with another window gets a separate averaging
                    // wrapper.
                    var accumulationSettings = settings.AccumulationSettings.GetAveragingWindowProvider( settings.IsRecent );
                    switch( description.ValueType )
                    {
                        case SeriesValueType.Byte:
                        case SeriesValueType.Long:
                        case SeriesValueType.Double:
                        case SeriesValueType.TimeValue:
                        // SnapshotReference is accepted by value type, but it gets a series only
                        // if the data is stored as double or TimeValue.
                        case SeriesValueType.SnapshotReference:
                            if( series.Count == 1 )
                            {
                                if( series[0] is TimedRealTimeSeries<double> timedSeries )
                                {
                                    presentationSeries = cache.LookupBuffer<AveragingSeries>( averagingSeries => averagingSeries.BaseBuffer == timedSeries && averagingSeries.Settings == accumulationSettings, () => new AveragingSeries( timedSeries, description.ValueType, accumulationSettings ) );
                                }
                                else if( series[0] is TimedRealTimeSeries<TimeValue> timeSeries2 )
                                {
                                    presentationSeries = cache.LookupBuffer<AveragingSeriesWithTime>( averagingSeries => averagingSeries.BaseBuffer == timeSeries2 && averagingSeries.Settings == accumulationSettings, () => new AveragingSeriesWithTime( timeSeries2, description.ValueType, accumulationSettings ) );
                                }
                            }
                            break;
                        // Operation values have their own averaging wrapper and need a
                        // TimedRealTimeSeries<OperationValue>. Any other element type leaves the
                        // result null.
                        case SeriesValueType.OperationValue:
                            if( series.Count == 1 )
                            {
                                if( series[0] is TimedRealTimeSeries<OperationValue> operationSeries )
                                {
                                    presentationSeries = cache.LookupBuffer<AveragingOpSeries>( averagingSeries => averagingSeries.BaseBuffer == operationSeries && averagingSeries.Settings == accumulationSettings, () => new AveragingOpSeries( operationSeries, description.ValueType, accumulationSettings ) );
                                }
                            }
                            break;
                            default:
                                break;
                    }
                    break;
                case SeriesPresentationType.IntervalCount:
                    // The interval provider also depends on IsRecent and is part of each cache
                    // key. Byte is not listed here, so Byte series give null.
                    var accumulationSettings2 = settings.AccumulationSettings.GetAccumulationIntervalProvider( settings.IsRecent );
                    switch( description.ValueType )
                    {
                        case SeriesValueType.Long:
                        case SeriesValueType.TimeValue:
                        case SeriesValueType.Double:
                            if( series.Count == 1 )
                            {
                                var baseSeries = series[0];
                                if( baseSeries is TimedRealTimeSeries<double> timedSeries )
                                {
                                    presentationSeries = cache.LookupBuffer<IntervalSeries>( intervalSeries => intervalSeries.BaseBuffer == timedSeries && intervalSeries.Settings == accumulationSettings2, () => new IntervalSeries( timedSeries, accumulationSettings2 ) );
                                }
                                else if( baseSeries is TimedRealTimeSeries<TimeValue> timeValueTimedSeries )
                                {
                                    presentationSeries = cache.LookupBuffer<TimeValueIntervalSeries>( intervalSeries => intervalSeries.BaseBuffer == timeValueTimedSeries && intervalSeries.Settings == accumulationSettings2, () => new TimeValueIntervalSeries( timeValueTimedSeries, accumulationSettings2 ) );
                                }
                            }
                            break;
                    }
                    break;
                case SeriesPresentationType.TimeValueScatter:
                case SeriesPresentationType.TimeValueLine:
                case SeriesPresentationType.TimeValueBar:
                    throw new NotImplementedException();
                case SeriesPresentationType.TimeLine:
                    TimedRealTimeSeriesBase timeLineSeries = null;
                    if( series.Count == 1 )
                    {
                        // A time line shows its input unchanged, but only for string or double
                        // series. The `as` cast and the type test clear timeLineSeries for any
                        // other type, which gives null.
                        timeLineSeries = series[0] as TimedRealTimeSeriesBase;

                        if( timeLineSeries is TimedRealTimeSeries<string> || timeLineSeries is TimedRealTimeSeries<double> )
                        {
                        }
                        else
                        {
                            timeLineSeries = null;
                        }
                    }

                    if( timeLineSeries != null )
                    {
                        // This reference is balanced by the Release after offsetting, as in the
                        // numeric Discrete branch.
                        timeLineSeries.AddRef();
                        presentationSeries = timeLineSeries;
                    }
                    break;
            }

            if( presentationSeries != null )
            {
                if( applyTimeOffset )
                {
                    // In the no-offset case ApplyTimeOffset returns the same series with one more
                    // reference. Releasing presentationSeries here keeps the count balanced in
                    // that case.
                    if( presentationSeries is TimedRealTimeSeriesBase timedBehavior )
                    {
                        // The origin value is subtracted only for TimeDifference, and the
                        // interpolated origin value is included only for non-discrete series.
                        // Example: TimeDifference with IsDiscrete true gives subtract true and
                        // include false.
                        var offsetBehavior = ApplyTimeOffset( timedBehavior, settings.TimeOffsets, settings.PresentationType == SeriesPresentationType.TimeDifference, !settings.IsDiscrete, cache );
                        presentationSeries.Release();
                        return offsetBehavior;
                    }
                }
                return presentationSeries;
            }
            return null;
        }

        /// <summary>
        /// With a null base, null offsets or empty offsets, this returns the base itself with one
        /// more reference, and a null base stays null. Otherwise it looks up an offset wrapper
        /// whose base instance, both flags and offsets all match. On a miss, the base series
        /// creates that wrapper.
        /// </summary>
        public static TimedRealTimeSeriesBase ApplyTimeOffset( TimedRealTimeSeriesBase baseSeries, SeriesTimeOffsets timeOffsets, bool subtractOriginValue, bool includeInterpolatedOriginValue, RealTimeSeriesCache cache )
        {
            if( baseSeries != null && timeOffsets != null && !timeOffsets.IsEmpty )
            {
                // The predicate first tests for ITimeOffsetSeries, so plain series that happen to
                // share a base are never taken as matches.
                return cache.LookupBuffer<TimedRealTimeSeriesBase>( s => s is ITimeOffsetSeries tb && tb.BaseBuffer == baseSeries && tb.SubtractOriginValue == subtractOriginValue && tb.IncludeInterpolatedOriginValue == includeInterpolatedOriginValue && tb.TimeOffset == timeOffsets
                    , () => baseSeries.CreateTimeOffsetSeries( timeOffsets, subtractOriginValue, includeInterpolatedOriginValue ) );
            }

            baseSeries?.AddRef();
            return baseSeries;
        }
    }
}
