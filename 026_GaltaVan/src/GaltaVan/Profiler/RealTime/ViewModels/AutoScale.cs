namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Options for auto-scaling (zoom + pan) of a chart.
    /// </summary>
    public enum AutoScale
    {
        /// <summary>
        /// Disable auto-scaling
        /// </summary>
        None,

        /// <summary>
        /// Automatically adjust chart to include all chart series
        /// </summary>
        Full,

        /// <summary>
        /// Scroll/zoom with constant locked indices defined by <see cref="LockedRangeStartIndex"/>
        /// and <see cref="LockedRangeEndIndex"/>.
        /// </summary>
        LockedRange,

        /// <summary>
        /// Limit data series to latest defined by <see cref="LastPeriod"/>.
        /// </summary>
        Last
    }
}
