namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// The real-time series type.
    /// </summary>
    public enum ChartSeriesType
    {
        /// <summary>
        /// Line chart
        /// </summary>
        Line,

        /// <summary>
        /// Scatter chart
        /// </summary>
        Scatter,

        /// <summary>
        /// Bar chart
        /// </summary>
        Bar,

        /// <summary>
        /// Mountain chart
        /// </summary>
        Mountain,

        /// <summary>
        /// Event(scatter chart)
        /// </summary>
        Event
    }
}
