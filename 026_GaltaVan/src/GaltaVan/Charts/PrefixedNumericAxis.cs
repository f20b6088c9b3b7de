/*
 * Numeric axis that picks a prefix for its Unit from the visible range and shows values scaled to
 * that prefix. Whenever Unit or VisibleRange changes, UpdateActualUnit derives a prefix from the
 * largest absolute bound. It then stores the prefixed unit and its conversion multiplier, and
 * re-coerces ActualUnit and AxisTitle. The companion PrefixLabelFormatter multiplies each tick
 * value by that multiplier, and the title coercion inserts the prefixed unit's symbol into
 * PrefixAxisTitle.
 */
using System;

using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using DoubleRange = SciChart.Data.Model.DoubleRange;

using System.Windows;

using GaltaVan.Util;

namespace GaltaVan.Charts
{
    public class PrefixedNumericAxis : NumericAxis
    {
        public static readonly DependencyProperty PrefixAxisTitleProperty;
        public static readonly DependencyProperty UnitProperty;
        public static readonly DependencyProperty ActualUnitProperty;

        static PrefixedNumericAxis()
        {
            // Changing the title template only re-runs AxisTitle coercion, which does the
            // formatting.
            PrefixAxisTitleProperty = DependencyProperty.Register(
                "PrefixAxisTitle", typeof(string), typeof(PrefixedNumericAxis),
                new PropertyMetadata((object)null, (s, e ) =>
                {
                    ((PrefixedNumericAxis)s).CoerceValue(AxisTitleProperty);
                }));

            // Coercion maps null to Units.Empty, so Unit is never null when UpdateActualUnit calls
            // into it.
            UnitProperty = DependencyProperty.Register(
                "Unit", typeof(Unit), typeof(PrefixedNumericAxis),
                new PropertyMetadata(GaltaVan.Util.Units.Empty,
                (s, e) =>
                {
                    ((PrefixedNumericAxis)s).OnUnitChanged();
                }, (d, baseValue) => baseValue ?? GaltaVan.Util.Units.Empty));

            // Coercion replaces any value with the private actualUnit field, so re-coercing
            // publishes the latest computed unit.
            ActualUnitProperty = DependencyProperty.Register(
                "ActualUnit", typeof(Unit), typeof(PrefixedNumericAxis),
                new PropertyMetadata(null, null, (d, _) =>
                {
                    return ((PrefixedNumericAxis)d).actualUnit;
                }));

            // When PrefixAxisTitle is non-empty, AxisTitle becomes that string used as a format
            // string, with {0} replaced by the prefixed unit's symbol; otherwise the plain
            // AxisTitle is kept.
            AxisTitleProperty.AddOwner(typeof(PrefixedNumericAxis), new PropertyMetadata(null, null, (d, baseValue) =>
            {
                var axis = d as PrefixedNumericAxis;
                if(axis != null)
                {
                    var title = axis.PrefixAxisTitle;
                    if(!string.IsNullOrEmpty(title))
                    {
                        return string.Format(title, axis.ActualUnit.GetSymbolString(true));
                    }
                }
                return baseValue;
            }));
        }

        /// <summary>
        /// Backing value for ActualUnit; null forces the next UpdateActualUnit call to rebuild it.
        /// </summary>
        private Unit actualUnit;
        public PrefixedNumericAxis()
        {
            LabelProvider = new PrefixLabelFormatter();
            // Runs once at construction so that ActualUnit and UnitMultiplier are set before the
            // first visible-range change.
            OnUnitChanged();
        }

        void OnUnitChanged()
        {
            // Clearing actualUnit forces a rebuild even if the prefix is unchanged, because the
            // base unit itself differs.
            actualUnit = null;
            UpdateActualUnit(this.VisibleRange?.AsDoubleRange());
        }

        #region API Properties

        public string PrefixAxisTitle
        {
            get { return (string)GetValue(PrefixAxisTitleProperty); }
            set { SetValue(PrefixAxisTitleProperty, value); }
        }

        public Unit Unit
        {
            get { return (Unit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public Unit ActualUnit
        {
            get { return (Unit)GetValue(ActualUnitProperty); }
            set { throw new NotSupportedException("ActualUnit is readonly."); }
        }

        public double UnitMultiplier { get; private set; }

        #endregion


        #region API Methods

        protected override void OnVisibleRangeChanged(VisibleRangeChangedEventArgs args)
        {
            base.OnVisibleRangeChanged(args);

            var range = args.NewVisibleRange.AsDoubleRange();
            UpdateActualUnit(range);
        }

        void UpdateActualUnit(DoubleRange range)
        {
            var unit = this.Unit;

            // The prefix depends on the largest magnitude shown: a range of [-2500, 300] passes
            // 2500 to CalcPrefix. A null or undefined range uses Prefix.None.
            Prefix prefix = range != null && range.IsDefined ? unit.CalcPrefix(
                Math.Max(Math.Abs(range.Min), Math.Abs(range.Max))) : Prefix.None;

            // Recomputation is skipped while the prefix stays the same, so panning within one
            // magnitude does not re-coerce the title.
            if (actualUnit == null || actualUnit.UnitPrefix != prefix )
            {
                this.actualUnit = unit.SetPrefix(prefix);

                // The multiplier converts base-unit values to the prefixed unit, and
                // PrefixLabelFormatter applies it to every label.
                var conversion = unit.WantUnit(this.actualUnit, false);
                this.UnitMultiplier = conversion.Multiplier;

                this.CoerceValue(ActualUnitProperty);
                this.CoerceValue(AxisTitleProperty);
            }
        }

        #endregion

    }

    public class PrefixLabelFormatter : SciChart.Charting.Visuals.Axes.LabelProviders.LabelProviderBase
    {
        public PrefixLabelFormatter()
        {
        }

        #region Overrides 

        /// <summary>
        /// Cursor labels use the same scaling as tick labels.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        /// <summary>
        /// Doubles on a PrefixedNumericAxis are scaled by UnitMultiplier and printed to six
        /// significant digits in NumberConvert.DefaultCulture; with a multiplier of 0.001, 2500
        /// prints as 2.5. Other values fall back to ToString.
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            var axis = this.ParentAxis as PrefixedNumericAxis;
            if (axis != null && (dataValue is double))
            {
                var range = axis.VisibleRange.AsDoubleRange();

                return ((double)dataValue * axis.UnitMultiplier).ToString("g6", NumberConvert.DefaultCulture);
            }

            return dataValue.ToString();
        }

        /// <summary>
        /// Builds a numeric tick view model and fills it through the base UpdateDataContext.
        /// </summary>
        public override SciChart.Charting.Visuals.Axes.LabelProviders.ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var vm = new SciChart.Charting.Visuals.Axes.LabelProviders.NumericTickLabelViewModel();
            this.UpdateDataContext(vm, dataValue);
            return vm;
        }

        #endregion

    }
}
