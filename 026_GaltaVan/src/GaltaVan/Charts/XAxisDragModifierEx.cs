/*
 * Extends SciChart's X-axis drag modifier so that each pan or scale is reported to the dragged
 * axis's autoscale settings before the base class changes the range. The other overrides only
 * forward to the base.
 */
using System.Windows;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Core.Extensions;
using SciChart.Core.Utility.Mouse;
using SciChart.Charting;

namespace GaltaVan.Charts
{
    public class XAxisDragModifierEx : SciChart.Charting.ChartModifiers.XAxisDragModifier
    {
        public XAxisDragModifierEx()
        {
        }

        public override void OnAttached()
        {
            base.OnAttached();
        }

        public override void OnDetached()
        {
            base.OnDetached();
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);            
        }

        protected override IRange CalculateScaledRange(Point currentPoint, Point lastPoint, bool isSecondHalf, IAxis axis)
        {
            return base.CalculateScaledRange(currentPoint, lastPoint, isSecondHalf, axis);
        }

        /// <summary>
        /// A pan shifts both ends of the range, so both ends are reported as changed.
        /// </summary>
        protected override void PerformPan(Point currentPoint, Point lastPoint)
        {
            ChartModifierExtensions.NotifyManualScaling(this.CurrentAxis, true, true);
            base.PerformPan(currentPoint, lastPoint);
        }

        /// <summary>
        /// Dragging in the second half moves the high end and dragging in the first half moves the
        /// low end, so exactly one end is reported. Axes without settings, or with MaxLockedRange
        /// or LastPointLockedRange autoscale, are not notified.
        /// </summary>
        protected override void PerformScale(Point currentPoint, Point lastPoint, bool isSecondHalf)
        {            
            var autoscaleSettings = this.CurrentAxis.GetAutoscaleSettings();
            if (autoscaleSettings != null
                && autoscaleSettings.DefaultAutoscale != StandardAutoscale.MaxLockedRange
                && autoscaleSettings.DefaultAutoscale != StandardAutoscale.LastPointLockedRange)
            {
                autoscaleSettings.NotifyManualScaling(!isSecondHalf, isSecondHalf);                
            }
            base.PerformScale(currentPoint, lastPoint, isSecondHalf);            
        }
    }
}
