namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Which instances of a stream a delete removes. Only named in the ITempStreamProvider members that a downloaded session's streams
    /// don't support, so no value is used yet.
    /// </summary>
    internal enum StreamDeleteMode
    {
    }
}
