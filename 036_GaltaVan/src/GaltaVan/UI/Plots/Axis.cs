using System;
using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Base type for the axes of a plot. An axis learns its plot when it is added to it, and
	/// an AxisInfo carries its type and custom data into a new instance.
	/// </summary>
	public abstract class Axis : IDisposable
	{
		private AxisType axisType;
		private Plot plot;
		private object customData;
		private bool scalingEnabled = true;

		public abstract AxisInfo getAxisInfo();

		/// <summary>
		/// True when the info describes this axis, so that a plot can find the axis again.
		/// </summary>
		public abstract bool sameInfo(AxisInfo info);

		protected internal abstract void Draw(HybridGraphics g, int drawPriority);

		protected internal abstract void SetAxisPosition(RectangleF plotPartArea, float lowPos, float highPos);

		public abstract void zoomRect(RectangleF rect, ZoomDirection zoomDirection);

		public abstract void zoomIn(PointF screenPoint);

		public abstract void zoomOut(PointF screenPoint);

		protected Axis(AxisType axisType)
		{
			this.axisType = axisType;
		}

		public AxisType AxisType
		{
			get
			{
				return axisType;
			}
		}

		/// <summary>
		/// Axes start enabled; a disabled axis keeps its range through autoscaling and zooming.
		/// </summary>
		public bool ScalingEnabled
		{
			get
			{
				return scalingEnabled;
			}
			set
			{
				scalingEnabled = value;
			}
		}

		public Plot Plot
		{
			get
			{
				return plot;
			}
		}

		internal void setPlot(Plot plot)
		{
			this.plot = plot;
			OnPlotChanged();
		}

		protected virtual void OnPlotChanged()
		{
		}

		/// <summary>
		/// The room the axis needs around the plot part area; none unless overridden.
		/// </summary>
		protected internal virtual ExtraAxisSize GetExtraAxisSize(HybridGraphics g)
		{
			return new ExtraAxisSize();
		}

		public void setCustomData(object customData)
		{
			this.customData = customData;
		}

		public object getCustomData()
		{
			return customData;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Suppresses finalization once cleanup has run. The finalizer calls Dispose(false), so
		/// overrides must not touch other managed objects in that case.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Axis()
		{
			Dispose(false);
		}
	}
}
