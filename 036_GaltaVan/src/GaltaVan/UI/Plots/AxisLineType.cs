namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Indexes of ScalarAxis.axisLines by side: the low line is the top one of an X axis and the
    /// left one of a Y axis, the high line the bottom or right one.
    /// </summary>
    public enum AxisLineType
    {
        LEFT = ScalarAxis.SCALAR_AXISLINE_LOW,
        BOTTOM = ScalarAxis.SCALAR_AXISLINE_HIGH
    }
}
