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
        Long,
        /// <summary>The name of a value as shown in a graph label.</summary>
        Graph,
        /// <summary>The name of a value as shown next to its current value.</summary>
        CurrentValue,
        /// <summary>The name with the sub type after it, as shown in the series settings.</summary>
        SubTypeAfter
    }
}
