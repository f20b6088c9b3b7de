/*
 * Column series that defaults to uniform column widths and adds two styleable dependency
 * properties, Offset (default 0) and MaxColumnWidth (default 160). It also nests a per-color pen
 * cache that creates pens on demand through a render context and releases them all when disposed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Drawing.Common;

namespace GaltaVan.Charts
{
    public class FastColumnRenderableSeriesEx : FastColumnRenderableSeries
    {
        #region Constructors

        public FastColumnRenderableSeriesEx()
        {
            // Set in the constructor, so it is a local value that takes precedence over style
            // setters for UseUniformWidth.
            UseUniformWidth = true;
        }

        #endregion

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset", typeof (double), typeof (FastColumnRenderableSeriesEx), new PropertyMetadata(0.0d));

        public static readonly DependencyProperty MaxColumnWidthProperty = DependencyProperty.Register(
            "MaxColumnWidth", typeof(double), typeof(FastColumnRenderableSeriesEx), new PropertyMetadata(160.0d));

        public double MaxColumnWidth
        {
            get { return (double)GetValue(MaxColumnWidthProperty); }
            set { SetValue(MaxColumnWidthProperty, value); }
        }

        public double Offset
        {
            get { return (double) GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

       
        /// <summary>
        /// Caches one pen per color, all sharing the antialiasing, stroke thickness, opacity and
        /// round line cap given at construction. The manager owns the pens: callers must not
        /// dispose pens returned by GetPen, and must dispose the manager to release them.
        /// </summary>
        private class PenManager : System.IDisposable
        {
            private readonly IRenderContext2D _renderContext;
            private readonly bool _antiAliasing;
            private readonly float _strokeThickness;
            private readonly double _opacity;

            private readonly Dictionary<Color, IPen2D> _renderPens;

            public PenManager(IRenderContext2D renderContext, bool antiAliasing, float strokeThickness, double opacity)
            {
                _renderContext = renderContext;
                _antiAliasing = antiAliasing;
                _strokeThickness = strokeThickness;
                _opacity = opacity;
                _renderPens = new Dictionary<Color, IPen2D>();
            }

            public IPen2D GetPen(Color color)
            {
                IPen2D result;
                // A repeated color returns the cached pen, so a manager creates at most one pen
                // per color.
                if(_renderPens.TryGetValue(color, out result))
                {
                    return result;
                }

                result = _renderContext.CreatePen(
                    color, _antiAliasing, _strokeThickness, _opacity, null, PenLineCap.Round);
                _renderPens.Add(color, result);
                return result;
            }

            #region IDisposable interface 

            public void Dispose()
            {
                // Clearing after disposal means a reused manager creates fresh pens instead of
                // handing out disposed ones.
                foreach(var pen in _renderPens.Values)
                {
                    pen.Dispose();
                }
                _renderPens.Clear();
            }

            #endregion IDisposable interface

        }


    }
}
