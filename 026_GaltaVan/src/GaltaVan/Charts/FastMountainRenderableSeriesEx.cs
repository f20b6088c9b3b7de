/*
 * Keeps a mountain series' zero line within the Y axis' visible range. A coercion callback clamps
 * ZeroLineY to VisibleRange, and each draw re-runs that coercion. GetYZeroCoord clamps the value
 * again against the render pass's coordinate calculator before converting it to a screen
 * coordinate.
 */
using System;
using System.Windows;

using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.Common;

namespace GaltaVan.Charts
{
    /// <summary>
    /// FastMountainRenderableSeriesEx ensures that the zero line y is always visible.
    /// </summary>
    internal class FastMountainRenderableSeriesEx : FastMountainRenderableSeries
    {
        static FastMountainRenderableSeriesEx()
        {
            BaseRenderableSeries.ZeroLineYProperty.OverrideMetadata(typeof(FastMountainRenderableSeriesEx),
                new PropertyMetadata(0.0, null, (d, baseValue) =>
                {
                    var series = d as BaseRenderableSeries;
                    if(series != null)
                    {
                        var axis = series.YAxis;
                        if(axis != null)
                        {
                            var range = axis.VisibleRange?.AsDoubleRange();
                            if(range != null)
                            {
                                // Clamps to [Min,Max]: with a visible range of [5,20], a base
                                // value of 0 coerces to 5 and 30 coerces to 20.
                                return Math.Max(Math.Min((double) baseValue, range.Max), range.Min);
                            }
                        }
                    }

                    return baseValue;
                }));
        }

        public FastMountainRenderableSeriesEx()
        { }

        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            // The axis range can change without ZeroLineY changing, so the coercion is re-run here
            // to pick up the current range.
            CoerceValue(ZeroLineYProperty);
            double zeroLineY = (double)this.GetValue(ZeroLineYProperty);
            base.InternalDraw(renderContext, renderPassData);
        }

        public override double GetYZeroCoord()
        {
            var zeroY = (double)GetValue(ZeroLineYProperty);
            // Clamps to the bounds this render pass actually uses, then maps the value to a screen
            // coordinate.
            zeroY = Math.Min(zeroY, CurrentRenderPassData.YCoordinateCalculator.VisibleMax);
            zeroY = Math.Max(zeroY, CurrentRenderPassData.YCoordinateCalculator.VisibleMin);

            return CurrentRenderPassData.YCoordinateCalculator.GetCoordinate(zeroY);
        }
    }
}
