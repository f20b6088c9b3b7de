namespace GaltaVan.Charts
{
    using SciChart.Charting.Visuals.Axes;

    /// <summary>
    /// Provides some extension methods for SciCharts modifier classes.
    /// </summary>
    public static class ChartModifierExtensions
    {
        /// <summary>
        /// Informs the axis, which can be a potentially compound axis, that it has been manually scaled.
        /// Must be called after Pan or Scale is called, so an axes knows whether scaling/panning has occured.
        /// </summary>        
        /// <param name="axis">The axis</param>
        /// <param name="lowEndChanged">Specifies whether the low end of the range has changed by manual panning/scaling</param>
        /// <param name="highEndChanged">Specifies whether the high end of the range has changed by manual panning/scaling</param>
        public static void NotifyManualScaling(this IAxis axis, bool lowEndChanged, bool highEndChanged)
        {
            // Category axes are excluded even though they pass the NumericAxis test, because they
            // have no autoscaling. Any other axis type is silently ignored.
            if (axis as NumericAxis is NumericAxis numAxis && !(axis is CategoryAxis)) // Categories don't support autoscaling, just return
            {
                AutoscaleSettings autoscaleSettings = ViewportManagerEx.GetAutoscaleSettings(numAxis);
                if (autoscaleSettings != null)
                {
                    autoscaleSettings.NotifyManualScaling(lowEndChanged, highEndChanged);
                }
            }
        }

        /// <summary>
        /// Gets the AutoscaleSettings for the specified axis, if any.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns>The AutoscaleSettings or null.</returns>
        public static AutoscaleSettings GetAutoscaleSettings(this IAxis axis)
        {
            if (axis is NumericAxis numAxis)
            {
                return ViewportManagerEx.GetAutoscaleSettings(numAxis);
            }

            return null;
        }
    }
}
