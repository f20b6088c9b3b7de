namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Known real-time series factories.
    /// </summary>
    public static class KnownRealTimeSeriesFactories
    {
        /// <summary>
        /// The id of the managed series factory.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId ManagedSeries = new RealTimeSeriesFactoryId("{2C30432F-F724-4755-A612-6A3C931EDBCE}");

        /// <summary>
        /// The id of the managed type series factory. Like the other ids, this string must stay
        /// fixed, since factories are looked up by it.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId ManagedTypeSeries = new RealTimeSeriesFactoryId("{87165826-0B94-463B-8328-44335FD56F62}");

        /// <summary>
        /// The id of the event series factory.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId EventSeries = new RealTimeSeriesFactoryId("{01823437-2843-46B7-B6DA-43B566D37AFC}");

        /// <summary>
        /// The id of the performance counter series factory.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId PerfCounters = new RealTimeSeriesFactoryId("{C7015487-15B4-46D5-AE57-C6BAE5026F29}");

        /// <summary>
        /// The id of the resource series factory. Each id here must differ from the others, or two
        /// factories would share a key.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId ResourceSeriesFactory = new RealTimeSeriesFactoryId("{4D1D2D44-E8C5-4CDC-80D2-1AE9DE4FB4F2}");
    }
}
