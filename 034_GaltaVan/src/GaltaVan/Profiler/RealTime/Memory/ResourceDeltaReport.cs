namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A real-time report of the unmanaged resources: the update of each resource.
    /// </summary>
    internal sealed class ResourceDeltaReport
    {
        internal ResourceDeltaItem[] Items;
    }
}
