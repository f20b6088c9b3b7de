/*
 * Computes autoscale ranges for SciChart axes from the series bound to them. CalculateYRange works
 * from one render pass's parallel arrays. GetMaximumRange scans the parent surface's series: it
 * handles X axes itself and hands Y axes to GetWindowedYRange, which measures each series only
 * inside an X range. All of them take RangeOptions flags that decide whether hidden and secondary
 * series count and whether the axis GrowBy and VisibleRangeLimit apply, and they throw
 * NotImplementedException for any axis that is not a NumericAxis. The surface-scanning paths
 * return null while a background-updated data series still has pending changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Services;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;


namespace GaltaVan.Charts
{
    internal static class ChartExtensions
    {
        /// <summary>
        /// Fraction passed to GrowBy for both ends when the combined X range has zero width, before
        /// any axis GrowBy is applied.
        /// </summary>
        const double ZeroRangeGrowBy = 0.01;

        /// <summary>
        /// Derives the Y extent of the series on this axis from the render pass's RenderableSeries,
        /// PointSeries, DataSeries and IndicesRanges arrays, which are indexed in parallel and read
        /// up to PointSeries.Length. Returns null when no series contributes, for example when all
        /// are hidden or bound to another Y axis.
        /// </summary>
        public static IRange CalculateYRange(this IAxis axis, string slaveAxisId, RenderPassInfo renderPassInfo, RangeOptions options)
        {
            if (axis.IsXAxis)
            {
                throw new InvalidOperationException("CalculateYRange is only valid on Y-Axis types");
            }

            if (!(axis is NumericAxis))
            {
                // NOTE: Version of SciChart.Charting.Visuals.Axes.Calculations.AxisCalculations
                // <= 2.3.0.1954 doesn't actually compute the range correctly if only one series is visible.
                throw new NotImplementedException();
            }

            bool growRange = (options & RangeOptions.GrowRange) != 0;
            bool includeHidden = (options & RangeOptions.IncludeHiddenSeries) != 0;
            bool includeSecondary = (options & RangeOptions.IncludeSecondarySeries) != 0;

            // Seeding with inverted extremes means the first contributing range overwrites both;
            // if none contributes, yMin stays above yMax and the method returns null below.
            double yMax = double.MinValue;
            double yMin = double.MaxValue;
            int count = renderPassInfo.PointSeries.Length;

            for (int i = 0; i < count; i++)
            {
                IRenderableSeries series = renderPassInfo.RenderableSeries[i];
                IPointSeries pointSeries = renderPassInfo.PointSeries[i];
                // Empty slots and series bound to a different Y axis are skipped rather than
                // failing the whole pass.
                if (series == null || pointSeries == null ||
                     series.YAxisId != axis.Id)
                {
                    continue;
                }

                if (!includeHidden && !series.IsVisible)
                    continue;
                if (!includeSecondary && ViewportManagerEx.GetIsSecondary((DependencyObject)series))
                    continue;

                // Get Window YRange, modified for windowed values of X
                IDataSeries dataSeries = renderPassInfo.DataSeries[i];
                var xindices = renderPassInfo.IndicesRanges[i];
                DoubleRange dataRange;
                // For an Xy series whose visible index span is under 1000 points, the Y range is
                // read from the data series over exactly those indices. Larger spans, and other
                // series types, use the Y range of the resampled point series.
                if (dataSeries.DataSeriesType == DataSeriesType.Xy
                    && xindices.Diff.CompareTo(1000) < 0)
                {
                    // Use less eager Y range fetchin for small ranges,
                    // to prevent Y range from increasing as new data points
                    // are fetched.
                    dataRange = dataSeries.GetWindowedYRange(new IndexRange(xindices.Min, xindices.Max)).AsDoubleRange();
                }
                else
                {
                    dataRange = pointSeries.GetYRange();
                }

                // Running union: ranges [2,5] and [-1,3] yield yMin -1 and yMax 5.
                yMin = yMin < dataRange.Min ? yMin : dataRange.Min;
                yMax = yMax > dataRange.Max ? yMax : dataRange.Max;
            }

            if (yMin <= yMax)
            {
                IRange yRange = RangeFactory.NewRange(yMin, yMax);

                // Growth applies only when GrowRange is requested and the axis defines a GrowBy;
                // IsLogarithmicAxis is passed through so log axes grow in log space.
                if (!growRange || axis.GrowBy == null)
                {
                    return yRange;
                }
                else
                {
                    return yRange.GrowBy(axis.GrowBy.Min, axis.GrowBy.Max, axis.IsLogarithmicAxis);
                }

            }
            else
            {
                // No useful values; don't adjust the range
                return null;
            }
        }

        /// <summary>
        /// Maps the settings' IncludeHiddenSeries and IncludeSecondarySeries flags onto
        /// RangeOptions. GrowRange is never set on this path, so the result is neither grown nor
        /// clipped.
        /// </summary>
        public static IRange GetMaximumRange(this IAxis axis, AutoscaleSettings settings)
        {
            RangeOptions options = RangeOptions.None;
            if (settings.IncludeHiddenSeries) options |= RangeOptions.IncludeHiddenSeries;
            if (settings.IncludeSecondarySeries) options |= RangeOptions.IncludeSecondarySeries;

            return GetMaximumRange(axis, options);
        }


        /// <summary>
        /// Returns the full data extent of the axis' series on the parent surface. For an X axis it
        /// unions the X range of each qualifying series; for a Y axis it uses GetWindowedYRange. An
        /// axis with no surface or no series yields an empty DoubleRange rather than null.
        /// </summary>
        public static IRange GetMaximumRange(this IAxis axis, RangeOptions options)
        {
            if (!(axis is NumericAxis))
            {
                // NOTE: Version of SciChart.Charting.Visuals.Axes.Calculations.AxisCalculations
                // <= 2.3.0.1954 doesn't actually compute the range correctly if only one series is visible.
                throw new NotImplementedException();
            }

            IRange result = null;
            var includeHidden = (options & RangeOptions.IncludeHiddenSeries) != 0;
            var includeSecondary = (options & RangeOptions.IncludeSecondarySeries) != 0;
            bool growRange = (options & RangeOptions.GrowRange) != 0;

            if (axis.ParentSurface is ISciChartSurface surface
                && surface.RenderableSeries != null
                && surface.RenderableSeries.Count > 0)
            {
                if (axis.IsXAxis)
                {
                    foreach (var series in surface.RenderableSeries
                        .Where(x => x.XAxisId == axis.Id
                            && (includeHidden || x.IsVisible)
                            && (includeSecondary || !ViewportManagerEx.GetIsSecondary((DependencyObject)x))))
                    {
                        var dataSeries = series.DataSeries;
                        if (dataSeries != null)
                        {
                            // Holding SyncRoot keeps the pending-change check and the range read
                            // consistent with concurrent writers of the same data series.
                            lock (dataSeries.SyncRoot)
                            {
                                if (dataSeries is IBackgroundUpdateSeries updateSeries
                                    && updateSeries.HasPendingChanges)
                                {
                                    // Ranges not updated; return null to abort autoscaling.
                                    return null;
                                }

                                // Empty series and undefined X ranges are ignored, so they cannot
                                // widen or poison the union.
                                if (dataSeries.HasValues)
                                {
                                    var xRange = series.GetXRange();
                                    if (xRange != null && xRange.IsDefined)
                                    {
                                        // The first defined range seeds the result and later ones
                                        // are unioned in; for example, [0,10] and [5,20] give
                                        // [0,20].
                                        result = result != null ? xRange.Union(result) : xRange;
                                    }
                                }
                            }
                        }
                    }

                    if (result != null)
                    {
                        if (result.IsZero)
                        {
                            result = result.GrowBy(ZeroRangeGrowBy, ZeroRangeGrowBy);
                        }

                        if (growRange && axis.GrowBy != null)
                        {
                            result = result.GrowBy(axis.GrowBy.Min, axis.GrowBy.Max, axis.IsLogarithmicAxis);
                        }
                    }

                }
                else
                {
                    // A null from GetWindowedYRange, meaning pending background changes, is not
                    // returned here; it falls through to the empty DoubleRange at the end.
                    result = GetWindowedYRange(axis, null, options);
                }


                if (growRange &&
                    result != null &&
                    axis.VisibleRangeLimit != null)
                {
                    // Check that range doesn't exceed any VisibileRangeLimit,
                    // if growing.
                    result.ClipTo(axis.VisibleRangeLimit.AsDoubleRange(), axis.VisibleRangeLimitMode);
                }
            }

            return result ?? new DoubleRange();
        }

        /// <summary>
        /// Unions the Y ranges of this axis' series, each measured only over an X range. That X
        /// range comes from xRanges, keyed by the series' XAxisId, when supplied; otherwise it is
        /// the target visible range of that X axis. The union starts from an all-NaN range.
        /// </summary>
        public static IRange GetWindowedYRange(this IAxis axis, IDictionary<string, IRange> xRanges, RangeOptions options)
        {
            if (!(axis is NumericAxis))
            {
                // NOTE: Version of SciChart.Charting.Visuals.Axes.Calculations.AxisCalculations
                // <= 2.3.0.1954 doesn't actually compute the range correctly if only one series is visible.
                throw new NotImplementedException();
            }

            IRange result = new DoubleRange(double.NaN, double.NaN);
            var includeHidden = (options & RangeOptions.IncludeHiddenSeries) != 0;
            // Secondary series contribute only when IncludeSecondarySeries is set.
            var includeSecondary = (options & RangeOptions.IncludeSecondarySeries) != 0;
            bool growRange = (options & RangeOptions.GrowRange) != 0;

            if (axis.ParentSurface is ISciChartSurface surface
                && surface.RenderableSeries != null
                && surface.RenderableSeries.Count > 0)
            {
                foreach (var series in surface.RenderableSeries
                    .Where(x => x.YAxisId == axis.Id
                        && (includeHidden || x.IsVisible)
                        && (includeSecondary || !ViewportManagerEx.GetIsSecondary((DependencyObject)x))))
                {
                    IRange xRange;
                    // Caller-supplied X ranges take precedence. An empty XAxisId passes a null
                    // axis to GetActualTargetVisibleRange.
                    if (xRanges != null && xRanges.ContainsKey(series.XAxisId))
                    {
                        xRange = xRanges[series.XAxisId];
                    }
                    else 
                    {
                        xRange = ViewportManagerEx.GetActualTargetVisibleRange(string.IsNullOrEmpty(series.XAxisId) ? null : surface.XAxes.GetAxisById(series.XAxisId));
                    }

                    var dataSeries = series.DataSeries;
                    if (dataSeries != null)
                    {
                        lock (dataSeries.SyncRoot)
                        {
                            if (dataSeries is IBackgroundUpdateSeries updateSeries
                                && updateSeries.HasPendingChanges)
                            {
                                // Ranges not updated; return null to abort autoscaling.
                                return null;
                            }

                            if (xRange != null && xRange.IsDefined)
                            {
                                // NOTE: Renderables don't actually return a window Y range here, apparently.
                                // NOTE: Different renderables seem to return NaN also for different ranges.
                                var seriesRange = series.GetYRange(xRange).AsDoubleRange();
                                // Series whose windowed range comes back undefined are left out of
                                // the union.
                                if (seriesRange.IsDefined)
                                {
                                    result = seriesRange.Union(result);
                                }
                            }
                        }
                    }
                }

                // A zero-width range is widened by the axis GrowBy, when the axis defines one.
                if (result.IsZero && axis.GrowBy != null)
                {
                    result = GrowBy(result, axis.GrowBy.Min,
                        axis.GrowBy.Max,
                        axis.IsLogarithmicAxis);
                }

                if (growRange && axis.GrowBy != null)
                {
                    result = GrowBy(result, axis.GrowBy.Min,
                        axis.GrowBy.Max,
                        axis.IsLogarithmicAxis);
                }

                if (growRange &&
                    axis.VisibleRangeLimit != null)
                {
                    // Check that range doesn't exceed any VisibileRangeLimit,
                    // if growing.
                    result.ClipTo(axis.VisibleRangeLimit.AsDoubleRange(), axis.VisibleRangeLimitMode);
                }
            }

            // When no defined range was found and growing is requested, the current VisibleRange
            // is returned so the axis keeps its range instead of taking NaN bounds.
            if (!result.IsDefined)
            {
                if (growRange && axis.VisibleRange != null)
                {
                    return axis.VisibleRange.AsDoubleRange();
                }
            }
            return result;
        }

        /// <summary>
        /// Widens a range by fractions of its width on each side. On a logarithmic axis the
        /// fractions apply to the width in decades: [10,1000] with 0.1 and 0.1 spans log10 1 to 3,
        /// grows by 0.2 each way and becomes about [6.31,1585]. Non-positive bounds are replaced by
        /// double.Epsilon so that Log10 stays finite.
        /// </summary>
        static IRange GrowBy(this IRange range, double minFraction, double maxFraction, bool isLogarithmic)
        {
            if (isLogarithmic)
            {
                DoubleRange lastVisibleRange = range.AsDoubleRange();
                double mind = lastVisibleRange.Min <= 0.0 ? double.Epsilon : lastVisibleRange.Min;
                double maxd = lastVisibleRange.Max <= 0.0 ? double.Epsilon : lastVisibleRange.Max;
                double minc = Math.Log10(mind);
                double maxc = Math.Log10(maxd);
                double diff = maxc - minc;
                double minGrow = diff * minFraction;
                double maxGrow = diff * maxFraction;
                double newMin = Math.Pow(10.0, minc - minGrow);
                double newMax = Math.Pow(10.0, maxc + maxGrow);
                // Negative fractions can cross the bounds: -1 and -1 on [10,1000] give 1000 and
                // 10, so they are swapped to keep Min <= Max.
                if (newMin > newMax)
                {
                    double temp = newMin;
                    newMin = newMax;
                    newMax = temp;
                }
                DoubleRange newRange = new DoubleRange(newMin, newMax);

                return RangeFactory.NewWithMinMax(range, newRange.Min, newRange.Max);
            }
            else
            {
                // Linear axes use the range's own two-argument GrowBy.
                return range.GrowBy(minFraction, maxFraction);
            }
        }

        /// <summary>
        /// Returns a usable visible range through a fallback chain: the axis' target visible range
        /// if it is defined and non-zero, else the default non-zero range of an AxisBase, else
        /// [0,1].
        /// </summary>
        public static IRange GetValidVisibleRange(this IAxisCore axis)
        {
            var range = ViewportManagerEx.GetActualTargetVisibleRange(axis);
            if (range.SafeIsValid())
            {
                return range;
            }

            AxisBase axisBase = axis as AxisBase;
            if (axisBase != null)
            {
                return axisBase.GetDefaultNonZeroRange();
            }

            return new DoubleRange(0, 1);
        }

        /// <summary>
        /// Null-tolerant validity test: null, undefined and zero-width ranges all count as invalid.
        /// </summary>
        public static bool SafeIsValid(this IRange range)
        {
            return range != null && range.IsDefined && !range.IsZero;
        }
    }
}
