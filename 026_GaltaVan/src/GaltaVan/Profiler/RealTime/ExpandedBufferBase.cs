namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// A per-report view of real-time data that is brought up to date on request.
    /// </summary>
    public abstract class ExpandedBufferBase
    {
        public abstract BufferModification UpdateExpansion();
    }
}
