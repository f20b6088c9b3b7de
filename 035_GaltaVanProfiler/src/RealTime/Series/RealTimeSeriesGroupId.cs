namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// A id that identifies a group of series in a real time series list.
    /// </summary>
    public struct RealTimeSeriesGroupId
    {
        /// <summary>
        /// The raw group number, set only from inside the assembly.
        /// </summary>
        private readonly uint Id;

        internal RealTimeSeriesGroupId(uint id)
        {
            this.Id = id;
        }
    }
}
