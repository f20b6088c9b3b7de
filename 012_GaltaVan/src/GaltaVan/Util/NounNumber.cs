namespace GaltaVan.Util
{
    /// <summary>
    /// Whether a unit name is written in the singular or the plural; indexes TimeConvert's long names.
    /// </summary>
    public enum NounNumber
    {
        Singular = 0,
        Plural = 1
    }
}
