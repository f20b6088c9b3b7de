using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{

	/// <summary>
	/// Base type for the axes of a plot. An axis starts with scaling enabled, and an AxisInfo carries
	/// only its type and custom data into a new instance.
	/// </summary>
	public abstract class Axis
	{
		public const int Unassigned = -1;
		private AxisType kind;
		private Plot host;
		private bool enabled;
		private object tag;
		public abstract AxisInfo getAxisInfo();

		public abstract bool sameInfo(AxisInfo state);

		protected internal abstract void Draw(HybridGraphics context, int pass);

		protected internal abstract void SetAxisPosition(RectangleF plotPartArea, float lowPos, float highPos);

		protected Axis(AxisType kind)
		{
			this.kind = kind;
			this.enabled = true;
		}

		protected Axis(AxisInfo state)
		{
			this.kind = state.axisType;
			this.enabled = true;
			this.tag = state.customData;
		}

		public AxisType AxisType
		{
			get
			{
				return this.kind;
			}
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		public virtual void zoomRect(global::System.Drawing.RectangleF bounds, ZoomDirection area)
		{
		}

		public virtual void zoomIn(global::System.Drawing.PointF point)
		{
		}

		public virtual void zoomOut(global::System.Drawing.PointF point)
		{
		}

		public Plot Plot
		{
			get
			{
				return this.host;
			}
		}

		internal void setPlot(Plot host)
		{
			this.host = host;
			this.OnPlotChanged();
		}

		protected virtual void OnPlotChanged()
		{
		}

		protected internal virtual ExtraAxisSize GetExtraAxisSize(HybridGraphics context)
		{
			return new ExtraAxisSize(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0, 0);
		}

		protected virtual bool IsDraggable
		{
			get
			{
				return false;
			}

		}

		public void setCustomData(object tag)
		{
			this.tag = tag;
		}

		public object getCustomData()
		{
			return this.tag;
		}

		public bool ScalingEnabled
		{
			get
			{
				return this.enabled;
			}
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
			this.Dispose(true);
			global::System.GC.SuppressFinalize(this);
		}

		~Axis()
		{
			this.Dispose(false);
		}
	}
}
