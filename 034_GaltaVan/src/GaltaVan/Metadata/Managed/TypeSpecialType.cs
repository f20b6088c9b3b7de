namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The kind of a runtime type (class, value type or interface), in the bits of
    /// <see cref="KindMask"/>.
    /// </summary>
    public enum TypeSpecialType
    {
        Class = 0,
        ValueType = 1,
        Interface = 2,
        KindMask = 3
    }
}
