namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// The values of AutoScaleData.type: which ends autoscaling moves. A free range moves both
    /// ends, a locked range only the high end (keeping the length), an expanding range only the
    /// low end, and the last-point kinds follow the last data point. The values match the
    /// AutoScaleData constants of the same meaning.
    /// </summary>
    public static class Ranging
    {
        public const int FREE_RANGE = AutoScaleData.MIN_MAX;
        public const int EXPANDING_RANGE = AutoScaleData.MIN_LOCKED_RANGE;
        public const int LOCKED_RANGE = AutoScaleData.MAX_LOCKED_RANGE;
        public const int LAST_POINT_EXPANDING_RANGE = AutoScaleData.LAST_POINT;
        public const int LAST_POINT_LOCKED_RANGE = AutoScaleData.LAST_POINT_LOCKED_RANGE;
    }
}
