/*
 * Draws up to two curves, one per CurveType slot, each fed by a data source, a function or four
 * parametric values, and paints them with two fills through one shared CurveRenderer. Every curve
 * setter fills a slot, clears that slot's other kinds and marks the cache stale. Each slot may
 * carry its own X and Y scales or fall back to the default scales. Measure compares source counts
 * and shape versions, scale ranges and scale f values with what it recorded last time, rebuilds
 * the renderer's curves only when something changed, and Draw then paints from that renderer. Data
 * sources are kept locked or unlocked to match the A flag, both on refresh and whenever a slot's
 * source is swapped.
 */
namespace Plots
{

	public class CurveSeries : global::SeriesBase
	{

		/// <summary>
		/// Used instead of the X scale's range when its d() is true; see Measure.
		/// </summary>
		private global::PlotCore.AxisRange visibleRange;
		private global::AxisScale2 defaultXScale;
		private global::AxisScale2 defaultYScale;
		/// <summary>
		/// Set at the end of a Measure that ran without an exception and cleared by every curve
		/// setter; IsCacheValid fails while it is false.
		/// </summary>
		private bool isComputed;
		/// <summary>
		/// Each scale's f value at the last rebuild; IsCacheValid compares these, so any change to
		/// f forces a new computation.
		/// </summary>
		private int xScaleVersion;
		private int yScaleVersion;
		private global::PlotCore.FillStyle firstFill = new global::PlotCore.ColorBrush(global::System.Drawing.Color.Red);

		private global::PlotCore.FillStyle secondFill = new global::PlotCore.ColorBrush(global::System.Drawing.Color.Blue);

		/// <summary>
		/// Per-slot inputs indexed by (int)CurveType; the setters leave a slot holding only one of
		/// data source, function or parametric values.
		/// </summary>
		private global::Plots.DataSourceBase[] dataSources = new global::Plots.DataSourceBase[2];

		private global::PlotCore.FunctionSource[] functions = new global::PlotCore.FunctionSource[2];

		private global::Plots.CurveSeries.ParametricArgs[] parametrics = new global::Plots.CurveSeries.ParametricArgs[2];

		private global::CurveRenderer renderer = new global::CurveRenderer();

		/// <summary>
		/// Per-slot scales, where null means the slot uses the default scale. Aj is called on each
		/// stored scale, and AT is called on it when it is replaced or released.
		/// </summary>
		private global::AxisScale2[] xScales = new global::AxisScale2[2];

		private global::AxisScale2[] yScales = new global::AxisScale2[2];

		/// <summary>
		/// Starting at -1 makes the first Measure treat any source with a version or count of zero
		/// or more as changed.
		/// </summary>
		private int[] shapeVersions = new int[] { -1, -1 };

		private int[] sourceCounts = new int[] { -1, -1 };

		/// <summary>
		/// Scale ranges used at the last rebuild; they also supply the X span when no visible range
		/// applies.
		/// </summary>
		private global::PlotCore.AxisRange cachedXRange;
		private global::PlotCore.AxisRange cachedYRange;

		/// <summary>
		/// Takes the default scales from the axes' GetTicks; unlike the other constructor, it does
		/// not call Aj on them.
		/// </summary>
		public CurveSeries(global::Plots.ScalarAxisBase xAxis, global::Plots.ScalarAxisBase yAxis)
		{
			this.defaultXScale = xAxis.GetTicks();
			this.defaultYScale = yAxis.GetTicks();
		}

		/// <summary>
		/// Calls Aj on both defaults; ReleaseResources later calls AT on them.
		/// </summary>
		public CurveSeries(global::AxisScale2 xScale, global::AxisScale2 yScale)
		{
			this.defaultXScale = xScale;
			this.defaultYScale = yScale;
			this.defaultXScale.Aj();
			this.defaultYScale.Aj();
		}

		/// <summary>
		/// Leaves the defaults null, so SetDefaultDataCurve and SetDefaultFunctionCurve throw
		/// InvalidOperationException on a series built this way.
		/// </summary>
		public CurveSeries()
		{
		}

		/// <summary>
		/// After a refresh, every attached source is locked while A is true and unlocked otherwise;
		/// SetDataSource applies the same rule when a slot changes.
		/// </summary>
		protected override void OnRefreshed(global::System.EventArgs e)
		{
			base.OnRefreshed(e);
			if (this.A)
			{
				for (int index = 0; index < this.dataSources.Length; index++)
				{
					if (this.dataSources[index] != null)
					{
						this.dataSources[index].Lock();
					}
				}
			}
			else
			{
				for (int index = 0; index < this.dataSources.Length; index++)
				{
					if (this.dataSources[index] != null)
					{
						this.dataSources[index].Unlock();
					}
				}
			}
		}

		/// <summary>
		/// Disposes the current fill before replacing it with a solid brush, which has the same
		/// effect as the FirstColor setter.
		/// </summary>
		public void SetFirstColor(global::System.Drawing.Color color)
		{
			if (this.firstFill != null)
			{
				this.firstFill.Dispose();
			}

			this.firstFill = new global::PlotCore.ColorBrush(color);
		}

		public global::System.Drawing.Color FirstColor
		{
			get
			{
				// Color.Empty whenever the fill is not a ColorBrush, including when it is null.
				if (!(this.firstFill is global::PlotCore.ColorBrush))
				{
					return global::System.Drawing.Color.Empty;
				}

				return ((global::PlotCore.ColorBrush)this.firstFill).xv();
			}

			set
			{
				if (this.firstFill != null)
				{
					this.firstFill.Dispose();
				}

				this.firstFill = new global::PlotCore.ColorBrush(value);
			}

		}

		/// <summary>
		/// Mirror of SetFirstColor for the second fill.
		/// </summary>
		public void SetSecondColor(global::System.Drawing.Color color)
		{
			if (this.secondFill != null)
			{
				this.secondFill.Dispose();
			}

			this.secondFill = new global::PlotCore.ColorBrush(color);
		}

		public global::System.Drawing.Color SecondColor
		{
			get
			{
				if (!(this.secondFill is global::PlotCore.ColorBrush))
				{
					return global::System.Drawing.Color.Empty;
				}

				return ((global::PlotCore.ColorBrush)this.secondFill).xv();
			}

			set
			{
				if (this.secondFill != null)
				{
					this.secondFill.Dispose();
				}

				this.secondFill = new global::PlotCore.ColorBrush(value);
			}

		}

		/// <summary>
		/// Reports false for every color.
		/// </summary>
		public bool IsSupportedColor(global::System.Drawing.Color color)
		{
			return false;
		}

		/// <summary>
		/// A slot without its own scale falls back to the default. Null means the two slots use
		/// different scales, and the series then has no common X scale. A slot left with no scale
		/// takes the other slot's.
		/// </summary>
		private global::AxisScale2 GetXScale()
		{
			global::AxisScale2 first = this.xScales[0] != null ? this.xScales[0] : this.defaultXScale;
			global::AxisScale2 second = this.xScales[1] != null ? this.xScales[1] : this.defaultXScale;
			if (second == null || object.Equals(first, second))
			{
				return first;
			}

			if (first == null)
			{
				return second;
			}

			return null;
		}

		/// <summary>
		/// Same selection rule as GetXScale, applied to the Y slots. Example: slot 0 with scale A
		/// and slot 1 on default D gives A only when A equals D, and null otherwise.
		/// </summary>
		private global::AxisScale2 GetYScale()
		{
			global::AxisScale2 first = this.yScales[0] != null ? this.yScales[0] : this.defaultYScale;
			global::AxisScale2 second = this.yScales[1] != null ? this.yScales[1] : this.defaultYScale;
			if (second == null || object.Equals(first, second))
			{
				return first;
			}

			if (first == null)
			{
				return second;
			}

			return null;
		}

		/// <summary>
		/// True only when a computation has run, both slots hold an input, both slots agree on
		/// their X and Y scales, and those scales still give the ranges and f values recorded at
		/// the last rebuild.
		/// </summary>
		protected bool IsCacheValid()
		{
			if (!this.isComputed)
			{
				return false;
			}

			int index;
			for (index = 0; index < 2; index++)
			{
				if (this.dataSources[index] == null && this.parametrics[index] == null && this.functions[index] == null)
				{
					return false;
				}
			}

			global::AxisScale2 xScale = this.GetXScale();
			global::AxisScale2 yScale = this.GetYScale();
			return xScale != null && yScale != null && this.cachedXRange.Equals(xScale.gU()) && this.cachedYRange.Equals(yScale.gU()) && this.xScaleVersion == xScale.f && this.yScaleVersion == yScale.f;
		}

		/// <summary>
		/// Swaps a slot's data source while keeping locks balanced: when A is true the old source
		/// is unlocked and the new one is locked, and when A is false neither is touched. Null
		/// empties the data part of the slot.
		/// </summary>
		private void SetDataSource(global::CurveType type, global::Plots.DataSourceBase source)
		{
			int index = (int)type;
			if (this.A && this.dataSources[index] != null)
			{
				this.dataSources[index].Unlock();
			}

			if (this.A && source != null)
			{
				source.Lock();
			}

			this.dataSources[index] = source;
		}

		/// <summary>
		/// Binds a data source to a slot with its own scales. AT runs on the old slot scales before
		/// Aj runs on the new ones, so reusing the same scale object goes through both calls. The
		/// slot's function and parametric values are cleared and the cache is marked stale.
		/// </summary>
		public void SetDataCurve(global::AxisScale2 xScale, global::AxisScale2 yScale, global::Plots.DataSourceBase source, global::CurveType type)
		{
			if (source == null)
			{
				throw new global::System.ArgumentNullException("Cannot set a curve with null PlotDataArray.");
			}

			// Only CurveType.g and the value 0 are accepted.
			if (type != global::CurveType.g && (int)type != 0)
			{
				throw new global::System.ArgumentException("Illegal CurveType supplied");
			}

			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = xScale;
			this.yScales[(int)type] = yScale;
			xScale.Aj();
			yScale.Aj();
			this.SetDataSource(type, source);
			this.functions[(int)type] = null;
			this.parametrics[(int)type] = null;
			this.isComputed = false;
		}

		/// <summary>
		/// Works like SetDataCurve, but the slot's scales are cleared so the slot falls back to the
		/// defaults, which must already be set.
		/// </summary>
		public void SetDefaultDataCurve(global::Plots.DataSourceBase source, global::CurveType type)
		{
			if (source == null)
			{
				throw new global::System.ArgumentNullException("Cannot set a curve with null PlotDataArray.");
			}

			if (type != global::CurveType.g && (int)type != 0)
			{
				throw new global::System.ArgumentException("Illegal CurveType supplied");
			}

			if (this.defaultXScale == null || this.defaultYScale == null)
			{
				throw new global::System.InvalidOperationException("No default scaler is set.");
			}

			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = null;
			this.yScales[(int)type] = null;
			this.SetDataSource(type, source);
			this.functions[(int)type] = null;
			this.parametrics[(int)type] = null;
			this.isComputed = false;
		}

		/// <summary>
		/// Binds a function with slot scales; SetDataSource(null) drops any previous data source
		/// and, when A is true, unlocks it.
		/// </summary>
		public void SetFunctionCurve(global::AxisScale2 xScale, global::AxisScale2 yScale, global::PlotCore.FunctionSource function, global::CurveType type)
		{
			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = xScale;
			this.yScales[(int)type] = yScale;
			xScale.Aj();
			yScale.Aj();
			this.functions[(int)type] = function;
			this.SetDataSource(type, null);
			this.parametrics[(int)type] = null;
			this.isComputed = false;
		}

		/// <summary>
		/// Function curve on the default scales; throws when either default scale is missing.
		/// </summary>
		public void SetDefaultFunctionCurve(global::PlotCore.FunctionSource function, global::CurveType type)
		{
			if (this.defaultXScale == null || this.defaultYScale == null)
			{
				throw new global::System.InvalidOperationException("No default scaler is set.");
			}

			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = null;
			this.yScales[(int)type] = null;
			this.functions[(int)type] = function;
			this.SetDataSource(type, null);
			this.parametrics[(int)type] = null;
			this.isComputed = false;
		}

		/// <summary>
		/// Stores the four values as ParametricArgs, which Measure passes in the same order to the
		/// renderer's g.
		/// </summary>
		public void SetParametricCurve(global::AxisScale2 xScale, global::AxisScale2 yScale, double arg1, double arg2, double arg3, double arg4, global::CurveType type)
		{
			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = xScale;
			this.yScales[(int)type] = yScale;
			xScale.Aj();
			yScale.Aj();
			this.SetDataSource(type, null);
			this.functions[(int)type] = null;
			this.parametrics[(int)type] = new global::Plots.CurveSeries.ParametricArgs(arg1, arg2, arg3, arg4);
			this.isComputed = false;
		}

		/// <summary>
		/// Parametric curve that falls back to the default scales.
		/// </summary>
		public void SetDefaultParametricCurve(double arg1, double arg2, double arg3, double arg4, global::CurveType type)
		{
			if (this.xScales[(int)type] != null)
			{
				this.xScales[(int)type].AT();
			}

			if (this.yScales[(int)type] != null)
			{
				this.yScales[(int)type].AT();
			}

			this.xScales[(int)type] = null;
			this.yScales[(int)type] = null;
			this.SetDataSource(type, null);
			this.functions[(int)type] = null;
			this.parametrics[(int)type] = new global::Plots.CurveSeries.ParametricArgs(arg1, arg2, arg3, arg4);
			this.isComputed = false;
		}

		/// <summary>
		/// On disposal, AT is called on every slot scale and default scale that is set, the
		/// references are cleared and the renderer is disposed; the base method runs in both cases.
		/// </summary>
		protected override void ReleaseResources(bool disposing)
		{
			if (disposing)
			{
				for (int index = 0; index < 2; index++)
				{
					if (this.xScales[index] != null)
					{
						this.xScales[index].AT();
					}

					if (this.yScales[index] != null)
					{
						this.yScales[index].AT();
					}

					this.xScales[index] = null;
					this.yScales[index] = null;
				}

				if (this.defaultXScale != null)
				{
					this.defaultXScale.AT();
				}

				if (this.defaultYScale != null)
				{
					this.defaultYScale.AT();
				}

				this.defaultXScale = null;
				this.defaultYScale = null;
				this.renderer.Dispose();
			}

			base.ReleaseResources(disposing);
		}

		/// <summary>
		/// Used at the next rebuild in Measure; this call does not clear isComputed, so it takes
		/// effect only once something else triggers a rebuild.
		/// </summary>
		public void SetVisibleRange(double min, double max)
		{
			this.visibleRange = new global::PlotCore.AxisRange(min, max);
		}

		public global::PlotCore.AxisRange GetVisibleRange()
		{
			return this.visibleRange;
		}

		public override global::Plots.ElementFactory GetExtent()
		{
			return null;
		}

		/// <summary>
		/// Reports the largest float for every point.
		/// </summary>
		public override float HitTestDistance(global::System.Drawing.Point point)
		{
			return float.MaxValue;
		}

		public override bool CanHandle(global::AxisOrientation orientation)
		{
			return true;
		}

		/// <summary>
		/// Prepares the renderer and always returns an empty rectangle. Data sources stay between
		/// BeginUpdate and EndUpdate for the whole call, and the finally block records their counts
		/// and versions even if the rebuild throws. isComputed becomes true only when no exception
		/// escapes.
		/// </summary>
		public override global::System.Drawing.RectangleF Measure()
		{
			for (int index = 0; index < 2; index++)
			{
				if (this.dataSources[index] != null)
				{
					this.dataSources[index].BeginUpdate();
					// Only growth invalidates: a higher shape version or count than the last
					// recorded one clears isComputed, while a smaller value does not.
					if (this.dataSources[index].GetShapeVersion() > this.shapeVersions[index] || this.dataSources[index].CountSource() > this.sourceCounts[index])
					{
						this.isComputed = false;
					}
				}
			}

			try
			{
				global::PlotCore.PlotContext plotContext = this.ar.Renderer;
				// When rw() is true, the step per unit of Scale is split into N sub-steps of size
				// R. Example: Scale 0.5 gives step 2, and with a resolution of 0.5 the ratio is 4,
				// so N is 4 and R is 0.5.
				if (plotContext.rw())
				{
					double scale = this.ar.Scale;
					double step = 1.0 / scale;
					double resolution = 1f / plotContext.yF(0.0033333334f, global::System.Drawing.GraphicsUnit.Inch);
					int subdivisions = (int)global::System.Math.Round(step / resolution);
					// Ratios up to 0.5 round to 0 (Math.Round rounds halves to even), so the clamp
					// keeps N at least 1.
					if (subdivisions < 1)
					{
						subdivisions = 1;
					}

					double subStep = step / (double)subdivisions;
					this.renderer.N = subdivisions;
					this.renderer.R = subStep;
				}
				else
				{
					// Otherwise the renderer uses one sub-step of size 1.
					this.renderer.R = 1.0;
					this.renderer.N = 1;
				}

				// A rebuild also happens when the renderer's P is false, even if the cached state
				// still matches.
				if (!this.IsCacheValid() || !this.renderer.P)
				{
					global::AxisScale2 xScale = this.GetXScale();
					global::AxisScale2 yScale = this.GetYScale();
					// Records the ranges and f values this rebuild is based on, for the next
					// IsCacheValid.
					this.cachedXRange.J(xScale.gU());
					this.cachedYRange.J(yScale.gU());
					this.xScaleVersion = xScale.f;
					this.yScaleVersion = yScale.f;
					// X span to draw: the visible range when its d() is true, otherwise the X
					// range just cached.
					double start = this.visibleRange.d() ? this.visibleRange.J() : this.cachedXRange.J();
					double end = this.visibleRange.d() ? this.visibleRange.c() : this.cachedXRange.c();
					this.renderer.y(xScale, yScale, start, end);
					// Each slot feeds the renderer from one kind only, checked in the order data
					// source, parametric, function; an empty slot adds nothing.
					for (int index = 0; index < 2; index++)
					{
						if (this.dataSources[index] != null)
						{
							this.renderer.h(this.dataSources[index], (global::CurveType)index);
						}
						else if (this.parametrics[index] != null)
						{
							this.renderer.g(this.parametrics[index].Arg1, this.parametrics[index].Arg2, this.parametrics[index].Arg3, this.parametrics[index].Arg4, (global::CurveType)index);
						}
						else if (this.functions[index] != null)
						{
							this.renderer.bl(this.functions[index], (global::CurveType)index);
						}
					}
				}
			}
			finally
			{
				for (int index = 0; index < 2; index++)
				{
					if (this.dataSources[index] != null)
					{
						this.sourceCounts[index] = this.dataSources[index].CountSource();
						this.shapeVersions[index] = this.dataSources[index].GetShapeVersion();
						this.dataSources[index].EndUpdate();
					}
				}
			}

			this.isComputed = true;
			return global::System.Drawing.RectangleF.Empty;
		}

		public override void Draw(global::PlotCore.DrawContext context, global::System.Drawing.RectangleF bounds)
		{
			// Paints both curves with the current fills and the foreground color from ar, using
			// whatever Measure last prepared in the renderer.
			global::System.Drawing.Color foreground = this.ar.GetForeground();
			this.renderer.L(context, this.firstFill, this.secondFill, foreground, false);
		}

		public override void DrawOverlay(global::PlotCore.DrawContext context, global::PlotCore.DrawContext overlay, global::System.Drawing.RectangleF bounds)
		{
		}

		/// <summary>
		/// Only orientation s has any effect. Each Y scale set on a slot receives the renderer's
		/// pR() and pa() results, in that order, through gh. Slots on the default Y scale are
		/// skipped.
		/// </summary>
		protected internal override void UpdateScalers(global::AxisOrientation orientation)
		{
			global::AxisOrientation current = orientation;
			switch (current)
			{
				case global::AxisOrientation.s:
					{
						global::PlotCore.ExtremaTracker first = this.renderer.pa();
						global::PlotCore.ExtremaTracker second = this.renderer.pR();
						for (int index = 0; index < 2; index++)
						{
							global::AxisScale2 scale = this.yScales[index];
							if (scale != null)
							{
								this.yScales[index].gh(second, first);
							}
						}

						break;
					}


				default:
					return;
			}
		}

		/// <summary>
		/// Holds the four numbers of one slot's parametric curve.
		/// </summary>
		private sealed class ParametricArgs
		{
			internal double Arg1;
			internal double Arg2;
			internal double Arg3;
			internal double Arg4;
			internal ParametricArgs(double arg1, double arg2, double arg3, double arg4)
			{
				this.Arg1 = arg1;
				this.Arg2 = arg2;
				this.Arg3 = arg3;
				this.Arg4 = arg4;
			}
		}
	}
}
