namespace GaltaVan.Util
{
    /// <summary>
    /// The form of a relative time unit's name: ":" (Colon), "min" (Short, Medium) or "minute" (Long).
    /// </summary>
    public enum RelateTimeNameType
    {
        Colon,
        Short,
        Medium,
        Long
    }
}
