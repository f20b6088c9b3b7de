namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The icons that display metadata (MetadataType) can attach to a value.
    /// </summary>
    public enum Icons
    {
        StampImage
    }
}
