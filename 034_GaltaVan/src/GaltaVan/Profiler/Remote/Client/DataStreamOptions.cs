namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// How a kept stream is stored (its compression and encryption). Only named in the ITempStreamProvider members that a downloaded session's streams
    /// don't support, so no value is used yet.
    /// </summary>
    internal enum DataStreamOptions
    {
    }
}
