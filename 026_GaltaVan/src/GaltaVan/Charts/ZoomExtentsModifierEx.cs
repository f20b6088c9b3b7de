/*
 * Runs the base zoom first, then walks the X axes and the Y axes in two identical loops. Each axis
 * is treated as a DependencyObject to reach the ViewportManagerEx attached values. Axes without
 * autoscale settings only lose their user visible range.
 */
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.Visuals.Axes;

namespace GaltaVan.Charts
{
    /// <summary>
    /// Provides a ZoomExtentsModifier that clears the user visible range of the axes and resets their
    /// default autoscale to StandardAutoscale.MinMax after zooming.
    /// </summary>
    public class ZoomExtentsModifierEx : SciChart.Charting.ChartModifiers.ZoomExtentsModifier
    {
        public ZoomExtentsModifierEx()
        {
        }

        protected override void PerformZoom()
        {            
            base.PerformZoom();

            foreach (IAxis? axis in this.XAxes)
            {
                // An axis that is not a DependencyObject reaches ViewportManagerEx as null.
                var axisEx = axis as DependencyObject;
                ViewportManagerEx.SetUserVisibleRange(axisEx, null);
                AutoscaleSettings? autoscaleSettings = ViewportManagerEx.GetAutoscaleSettings(axisEx);
                if (autoscaleSettings != null)
                {
                    autoscaleSettings.DefaultAutoscale = StandardAutoscale.MinMax;
                }
            }

            foreach (IAxis axis in this.YAxes)
            {
                var axisEx = axis as DependencyObject;                
                ViewportManagerEx.SetUserVisibleRange(axisEx, null);
                AutoscaleSettings? autoscaleSettings = ViewportManagerEx.GetAutoscaleSettings(axisEx);
                if (autoscaleSettings != null)
                {
                    autoscaleSettings.DefaultAutoscale = StandardAutoscale.MinMax;
                }
            }            
        }
    }
}
