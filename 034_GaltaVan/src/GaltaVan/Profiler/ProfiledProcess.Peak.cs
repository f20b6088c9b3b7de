namespace GaltaVan.Profiler
{
    /// <summary>
    /// The peak snapshot that the process holds back for a running session until it is collected.
    /// </summary>
    public partial class ProfiledProcess
    {
        /// <summary>
        /// The peak snapshot held back for the session; null when there is none.
        /// </summary>
        public PeakCallback PendingPeak { get; internal set; }
    }
}
