namespace Plots
{

	/// <summary>
	/// Base type for plot elements. An element starts enabled, and a saved ElementState carries
	/// only its kind and tag into a new instance.
	/// </summary>
	public abstract class PlotElement
	{
		public const int Unassigned = -1;
		private global::AxisOrientation kind;
		private global::Plots.PlotControl host;
		private bool enabled;
		private object tag;
		public abstract global::Plots.ElementState CreateState();

		public abstract bool RestoreState(global::Plots.ElementState state);

		protected internal abstract void RenderTo(global::PlotCore.DrawContext context, int pass);

		protected PlotElement(global::AxisOrientation kind)
		{
			this.kind = kind;
			this.enabled = true;
		}

		protected PlotElement(global::Plots.ElementState state)
		{
			this.kind = state.Kind;
			this.enabled = true;
			this.tag = state.Tag;
		}

		public global::AxisOrientation Kind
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

		public virtual void Layout(global::System.Drawing.RectangleF bounds, global::LayoutArea area)
		{
		}

		public virtual void OnPressed(global::System.Drawing.PointF point)
		{
		}

		public virtual void OnReleased(global::System.Drawing.PointF point)
		{
		}

		public global::Plots.PlotControl Host
		{
			get
			{
				return this.host;
			}
		}

		internal void AttachHost(global::Plots.PlotControl host)
		{
			this.host = host;
			this.OnAttached();
		}

		protected virtual void OnAttached()
		{
		}

		protected internal virtual global::Plots.AxisBounds CreateMetrics(global::PlotCore.DrawContext context)
		{
			return new global::Plots.AxisBounds(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0, 0);
		}

		protected virtual bool IsDraggable
		{
			get
			{
				return false;
			}

		}

		public void SetTag(object tag)
		{
			this.tag = tag;
		}

		public object GetTag()
		{
			return this.tag;
		}

		public bool IsEnabled
		{
			get
			{
				return this.enabled;
			}
		}

		protected virtual void OnDisposing(bool disposing)
		{
		}

		/// <summary>
		/// Suppresses finalization once cleanup has run. The finalizer calls OnDisposing(false), so
		/// overrides must not touch other managed objects in that case.
		/// </summary>
		public void Dispose()
		{
			this.OnDisposing(true);
			global::System.GC.SuppressFinalize(this);
		}

		~PlotElement()
		{
			this.OnDisposing(false);
		}
	}
}
