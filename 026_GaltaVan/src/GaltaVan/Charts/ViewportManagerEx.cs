using System.Windows;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace GaltaVan.Charts
{
    /// <summary>
    /// Holds the viewport state that the chart modifiers share per axis: the autoscale settings,
    /// the range the user has chosen, the range the axis is moving to, the scaled data range and
    /// whether a series is secondary (left out of autoscaling).
    /// </summary>
    public static class ViewportManagerEx
    {
        public static readonly DependencyProperty AutoscaleSettingsProperty = DependencyProperty.RegisterAttached(
            "AutoscaleSettings", typeof(AutoscaleSettings), typeof(ViewportManagerEx), new PropertyMetadata(null));

        public static readonly DependencyProperty IsSecondaryProperty = DependencyProperty.RegisterAttached(
            "IsSecondary", typeof(bool), typeof(ViewportManagerEx), new PropertyMetadata(false));

        public static readonly DependencyProperty UserVisibleRangeProperty = DependencyProperty.RegisterAttached(
            "UserVisibleRange", typeof(IRange), typeof(ViewportManagerEx), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetVisibleRangeProperty = DependencyProperty.RegisterAttached(
            "TargetVisibleRange", typeof(IRange), typeof(ViewportManagerEx), new PropertyMetadata(null));

        public static readonly DependencyProperty ScaledDataRangeProperty = DependencyProperty.RegisterAttached(
            "ScaledDataRange", typeof(IRange), typeof(ViewportManagerEx), new PropertyMetadata(null));

        public static AutoscaleSettings GetAutoscaleSettings(DependencyObject obj) => (AutoscaleSettings)obj.GetValue(AutoscaleSettingsProperty);

        public static void SetAutoscaleSettings(DependencyObject obj, AutoscaleSettings value) => obj.SetValue(AutoscaleSettingsProperty, value);

        public static bool GetIsSecondary(DependencyObject obj) => (bool)obj.GetValue(IsSecondaryProperty);

        public static void SetIsSecondary(DependencyObject obj, bool value) => obj.SetValue(IsSecondaryProperty, value);

        public static IRange GetUserVisibleRange(DependencyObject obj) => (IRange)obj.GetValue(UserVisibleRangeProperty);

        public static void SetUserVisibleRange(DependencyObject obj, IRange value) => obj.SetValue(UserVisibleRangeProperty, value);

        public static IRange GetTargetVisibleRange(DependencyObject obj) => (IRange)obj.GetValue(TargetVisibleRangeProperty);

        public static void SetTargetVisibleRange(DependencyObject obj, IRange value) => obj.SetValue(TargetVisibleRangeProperty, value);

        public static IRange GetScaledDataRange(DependencyObject obj) => (IRange)obj.GetValue(ScaledDataRangeProperty);

        public static void SetScaledDataRange(DependencyObject obj, IRange value) => obj.SetValue(ScaledDataRangeProperty, value);

        /// <summary>
        /// The range the axis is moving to, or its visible range when no target is set; null for
        /// no axis.
        /// </summary>
        public static IRange GetActualTargetVisibleRange(IAxisCore axis)
        {
            if (axis == null)
                return null;

            DependencyObject axisObject = axis as DependencyObject;
            return (axisObject != null ? GetTargetVisibleRange(axisObject) : null) ?? axis.VisibleRange;
        }

        /// <summary>
        /// The requested range clipped to the axis' visible range limit, if it has one.
        /// </summary>
        public static IRange GetValidatedVisibleRange(AxisBase axis, IRange range)
        {
            IRange limit = axis.VisibleRangeLimit;
            if (range == null || limit == null)
                return range;

            return range.ClipTo(limit, axis.VisibleRangeLimitMode);
        }
    }
}
