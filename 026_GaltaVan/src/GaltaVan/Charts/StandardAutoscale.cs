namespace GaltaVan.Charts
{
    /// <summary>
    /// How a chart axis follows its data: not at all, both ends, the high end only, or a range of
    /// locked width ending at the maximum or at the last point.
    /// </summary>
    public enum StandardAutoscale
    {
        None,
        MinMax,
        MinMaxAll,
        Max,
        MaxLockedRange,
        LastPointLockedRange
    }
}
