/*
 * A numeric axis that places one tick per whole index and labels each tick with the matching entry
 * of CategoryNames. The constructor installs a private tick provider and a label provider that
 * both read CategoryNames from this axis at call time, so the tick clamp and the labels follow the
 * list's current content. GetMaximumRange computes the X range from the series bound to this axis
 * and widens column series by half a category on each side so the end bars fit. It does not
 * support Y axes.
 */
using SciChart.Charting.Model;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GaltaVan.Charts
{
    /// <summary>
    /// A category axis which displays thicks without gaps, and where the tick label
    /// is derived from the <see cref="CategoryNames"/> property.
    /// </summary>
    public class CategoryAxis : NumericAxis
    {
        private class TickCalculator : TickProvider<double>
        {
            private CategoryAxis axis;

            internal TickCalculator(CategoryAxis axis )
            {
                this.axis = axis;
            }

            /// <summary>
            /// A delta of 1 for both major and minor steps gives one tick per category index.
            /// </summary>
            public DoubleAxisDelta GetDeltaFromRange(double min, double max, int minorsPerMajor, uint maxTicks)
            {
                return new DoubleAxisDelta(1, 1);
            }

            /// <summary>
            /// Ticks are the whole numbers inside the range, clamped to 0..Count when names exist.
            /// For example, range -0.3..4.7 with three names gives minIdx 0 and maxIdx 3, so the
            /// ticks are 0, 1, 2 and 3, and tick 3 gets an empty label from the formatter.
            /// </summary>
            public double[] GetMajorTicks(IRange<double> tickRange, IAxisDelta<double> tickDelta)
            {
                int minIdx = (int)Math.Ceiling(tickRange.Min);
                int maxIdx = (int)Math.Floor(tickRange.Max);
                var catNames = axis.CategoryNames;
                if (catNames != null)
                {
                    minIdx = Math.Min(catNames.Count, Math.Max(0, minIdx));
                    maxIdx = Math.Max(0, Math.Min(catNames.Count, maxIdx));
                }

                var ticks = new double[maxIdx - minIdx + 1];
                for (int i = minIdx; i <= maxIdx; i++)
                {
                    ticks[i - minIdx] = i;
                }

                return ticks;
            }

            public double[] GetMinorTicks(IRange<double> tickRange, DoubleAxisDelta tickDelta, double[] majorTicks)
            {
                return new double[0];
            }

            public double[] GetMinorTicks(IRange<double> tickRange, DoubleAxisDelta tickDelta)
            {
                return new double[0];
            }

            /// <summary>
            /// Uses the same clamping as the overload above but reads the range from the axis's
            /// VisibleRange. A range lying wholly beyond the names, such as 10..12 with three
            /// names, collapses to the single tick at 3.
            /// </summary>
            public override IList<double> GetMajorTicks(IAxisParams axis)
            {
                var visibleRange = axis.VisibleRange.AsDoubleRange();
                int minIdx = (int)Math.Ceiling(visibleRange.Min);
                int maxIdx = (int)Math.Floor(visibleRange.Max);
                var catNames = this.axis.CategoryNames;
                if (catNames != null)
                {
                    minIdx = Math.Min(catNames.Count, Math.Max(0, minIdx));
                    maxIdx = Math.Max(0, Math.Min(catNames.Count, maxIdx));
                }

                var ticks = new double[maxIdx - minIdx + 1];
                for (int i = minIdx; i <= maxIdx; i++)
                {
                    ticks[i - minIdx] = i;
                }

                return ticks;
            }

            public override IList<double> GetMinorTicks(IAxisParams axis)
            {
                return new double[0];
            }
        }

        private class CategoryLabelFormatter : LabelProviderBase
        {
            public CategoryLabelFormatter()
            { }

            public override string FormatCursorLabel(IComparable dataValue)
            {
                return this.FormatLabel(dataValue);
            }

            /// <summary>
            /// Truncates the value to an index, so a cursor at 1.7 shows the name at index 1, and
            /// -0.5 truncates to 0. An index outside the names gives an empty label.
            /// </summary>
            public override string FormatLabel(IComparable dataValue)
            {
                var categoryNames = ((CategoryAxis)this.ParentAxis).CategoryNames;
                if( categoryNames != null && dataValue is double value)
                {
                    int i = (int)value;
                    if( i >= 0 && i < categoryNames.Count)
                    {
                        return categoryNames[i];
                    }

                    return string.Empty;
                }

                return "A" + dataValue.ToString();
            }

            /// <summary>
            /// Reuses the numeric tick label view model, filled through UpdateDataContext.
            /// </summary>
            public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
            {
                var lblViewModel = new NumericTickLabelViewModel();
                this.UpdateDataContext(lblViewModel, dataValue);
                return lblViewModel;
            }
        }

        public static readonly DependencyProperty CategoryNamesProperty = DependencyProperty.Register("CategoryNames",
            typeof(IList<string>), typeof(CategoryAxis), new PropertyMetadata(null));

        public CategoryAxis() : base()
        {
            this.TickProvider = new TickCalculator(this);
            this.LabelProvider = new CategoryLabelFormatter();
        }

        public IList<string> CategoryNames
        {
            get { return (IList<string>)GetValue(CategoryNamesProperty); }
            set { SetValue(CategoryNamesProperty, value); }
        }

        /// <summary>
        /// Re-exposes the base ParentSurface as ISciChartSurface so that GetMaximumRange can read
        /// RenderableSeries.
        /// </summary>
        protected ISciChartSurface ParentSurface { get { return (ISciChartSurface)(object)base.ParentSurface; } }

        protected override void OnVisibleRangeChanged(VisibleRangeChangedEventArgs args)
        {
            base.OnVisibleRangeChanged(args);
        }

        /// <summary>
        /// Unions the X ranges of every series on this axis that has data. Column series are
        /// shifted back by their Offset and padded by 0.5 on each side, so XRange 0..4 with Offset
        /// 0 becomes -0.5..4.5 and bars centred on 0 and 4 fit whole. A zero-width result is
        /// coerced, GrowBy is applied only when the options ask for growth, and VisibleRangeLimit
        /// then clips the result.
        /// </summary>
        public IRange GetMaximumRange(RangeOptions options)
        {
            bool growRange = (options & RangeOptions.GrowRange) != 0;
            IRange range2 = new DoubleRange(double.NaN, double.NaN);
            if (this.ParentSurface != null && this.ParentSurface.RenderableSeries != null)
            {
                if (base.IsXAxis)
                {
                    foreach (var series in this.ParentSurface.RenderableSeries.Where(x => IsSeriesOnAxis(x)))
                    {
                        IRange xRange = series.DataSeries.XRange;
                        if (((xRange != null) && xRange.IsDefined))
                        {
                            var range = xRange.AsDoubleRange();
                            if (series is FastColumnRenderableSeriesEx fcRender)
                            {
                                range.Min -= fcRender.Offset;
                                range.Max -= fcRender.Offset;

                                range.Min -= 0.5;
                                range.Max += 0.5;
                            }

                            range2 = range.Union(range2);
                        }
                    }

                    if (range2.IsZero)
                    {
                        range2 = CoerceZeroRange(range2);
                    }

                    if (growRange && (base.GrowBy != null))
                    {
                        range2 = range2.GrowBy(base.GrowBy.Min, base.GrowBy.Max);
                    }

                }
                else
                {
                    // Calling this on a Y axis throws only when a parent surface with series
                    // exists; otherwise it reaches the VisibleRange fallback below.
                    throw new NotSupportedException();
                }

                if (growRange && base.VisibleRangeLimit != null)
                {
                    // ClipTo's return value replaces the unclipped range.
                    range2 = range2.ClipTo(base.VisibleRangeLimit);
                }
            }
            
            // When no series yields a defined range, the current VisibleRange is returned, or the
            // default non-zero range if that is undefined too.
            var vr = (VisibleRange != null && VisibleRange.IsDefined) ? VisibleRange : GetDefaultNonZeroRange();
            return ((range2 == null) || !range2.IsDefined) ? vr.AsDoubleRange() : range2;
        }
        /// <summary>
        /// A series belongs to this axis when its XAxisId equals this axis's Id and it has a data
        /// series. Series without data are skipped so that DataSeries.XRange is never read from
        /// null.
        /// </summary>
        private bool IsSeriesOnAxis(IRenderableSeries x)
        {
            return (x.XAxisId == base.Id) && (x.DataSeries != null);
        }
    }
}
