namespace GaltaVan.Charts
{
    /// <summary>
    /// Specifies the alignment of data within an axis range.
    /// </summary>
    public enum AxisDataAlignment
    {
        /// <summary>
        /// The minimum end of the axis range
        /// </summary>        
        Min,

        /// <summary>
        /// The maximum end of the axis range
        /// </summary>                        
        Max,

        /// <summary>
        /// The middle of the axis range
        /// </summary>                        
        Middle
    }
}
