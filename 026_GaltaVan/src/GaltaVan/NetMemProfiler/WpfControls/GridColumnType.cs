namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Specifies the type of a grid column.
    /// </summary>
    public enum GridColumnType
    {
        /// <summary>
        /// Standard Text
        /// </summary>
        Other,
        /// <summary>
        /// Specific to Text data type. Allows Text Searching and Text Filtering
        /// </summary>
        Text,
        /// <summary>
        /// Specific to Numeric data types. Allows Numeric Filtering and shows totals.
        /// </summary>
        Numeric
    }
}
