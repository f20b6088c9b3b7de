using GaltaVan.Collections;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Type-specific subtraction, used where generic arithmetic is not available.
    /// </summary>
    public interface ICalculator<T>
    {
        T Subtract(T value1, T value2);
    }
    /// <summary>
    /// Defines a real-time series that supports time-offsets.
    /// </summary>
    public interface ITimeOffsetSeries
    {
        /// <summary>
        /// Gets the base time series buffer.
        /// </summary>
        TimedRealTimeSeriesBase BaseBuffer { get; }

        /// <summary>
        /// Gets the time value offset. 
        /// </summary>
        SeriesTimeOffsets TimeOffset { get; }

        /// <summary>
        /// Gets whether the origin point should be subtracted or not.
        /// </summary>
        bool SubtractOriginValue { get; }

        /// <summary>
        /// Gets whether the interpolated origin point should be included in the time-offset
        /// series.
        /// </summary>
        bool IncludeInterpolatedOriginValue { get; }
    }
 }
