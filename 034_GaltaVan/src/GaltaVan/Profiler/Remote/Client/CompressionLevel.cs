namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// How hard a kept stream is compressed. Only named in the ITempStreamProvider members that a downloaded session's streams
    /// don't support, so no value is used yet.
    /// </summary>
    internal enum CompressionLevel
    {
    }
}
