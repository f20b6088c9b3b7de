namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Appended lets listeners add just the new tail. Changed means the changed entries may be
    /// anywhere.
    /// </summary>
    public enum RealTimeSeriesChangeType
    {
        /// <summary>
        /// Entry has been added to the end of the series (but entries has not been removed)
        /// </summary>
        Appended,

        /// <summary>
        /// One or more entries have been changed. The changes might or might not be continuous.
        /// </summary>
        Changed
    }

    public delegate void RealTimeSeriesChangeTypeEventHandler(object sender, RealTimeSeriesChangeTypeEventArgs eventArgs);

    /// <summary>
    /// How severe a series issue is.
    /// </summary>
    public enum RealTimeSeriesIssueLevel
    {
        Warning,
        Error
    }
}
