namespace GaltaVan.Util
{
    /// <summary>
    /// The SI base quantity a unit measures; Unspecified for units derived from several, Unknown for
    /// units of unknown dimension.
    /// </summary>
    public enum SI_TYPE
    {
        Unspecified,
        Unknown,
        Meter,
        Kilogram,
        Second,
        Ampere,
        Kelvin
    }
}
