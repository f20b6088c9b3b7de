namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// The kind of a TaggedValue, which selects how its Value is read.
    /// </summary>
    internal enum ANJ : int
    {
    }
}
