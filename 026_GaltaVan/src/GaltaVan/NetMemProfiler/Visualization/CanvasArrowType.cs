namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Backed by a byte to keep per-edge storage small. Delta and Short size their heads from
    /// ArrowLength, and Plain does not.
    /// </summary>
    public enum CanvasArrowType : byte
    {
        /// <summary>
        /// An open arrow with a fixed length normally pointing in parallel
        /// to the last line segment of the line/edge. Unlike the other two
        /// arrow types, the ArrowLength property is used instead of the LineWidth
        /// property when calculating the size of the triangle.
        /// </summary>
        Delta = 0,

        /// <summary>
        /// An arrow with fixed length formed by three line segments with small
        /// angles between the segments, i.e. a delta arrow that has been bent.
        /// Unlike the other two arrow types, the ArrowLength property is used instead 
        /// of the LineWidth property when calculating the size of the triangle.
        /// </summary>
        Short = 1,

        /// <summary>
        /// A flat open arrow normally pointing in parallel to the last line segment of the line/edge.
        /// </summary>
        Plain = 2,
    }
}
