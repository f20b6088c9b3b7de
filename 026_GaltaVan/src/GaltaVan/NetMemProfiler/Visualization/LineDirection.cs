namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Defines the line segment's primary direction.
    /// </summary>
    public enum LineDirection : byte
    {
        /// <summary>
        /// Force direction is not known (and hasn't been calculated)
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// All points have the same y value.
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// All points have the same x value
        /// </summary>
        Vertical = 2,

        /// <summary>
        /// The points do not form a horizontal or vertical line.
        /// </summary>
        NonOrthogonal = 3
    }
}
