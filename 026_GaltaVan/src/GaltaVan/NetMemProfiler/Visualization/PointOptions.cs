using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Combinable point flags.
    /// </summary>
    [Flags]
    public enum PointOptions
    {
        None = 0,

        /// <summary>
        /// The start point should be adjusted of either the start point is on the node, or the line
        /// is a very short (and the start point should be closest to the line point).
        /// </summary>
        StartNeedsAdjust = 0x1,

        /// <summary>
        /// The end point should be adjusted of either or both the start/end points are on the node, or the line is a very short.
        /// </summary>
        EndNeedsAdjust = 0x2,

        /// <summary>
        /// Groups should include this point in the non-padded bounds.
        /// </summary>
        IncludeInBounds = 0x4
    }
}
