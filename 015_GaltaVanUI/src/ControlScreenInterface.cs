namespace GaltaVan.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using GaltaVan.Drawing;

	/// <summary>
	/// Screen interface of a Windows Forms control: repaint requests, graphics and cursor go to
	/// the control, and mouse capture is held here for the control's mouse handlers to consult.
	/// Calls made before the control has a window handle do nothing.
	/// </summary>
	public class ControlScreenInterface : IScreenInterface2
	{
		private readonly Control control;
		private IMouseCapturer mouseCapturer;

		public ControlScreenInterface(Control control)
		{
			this.control = control;
		}

		public void Invalidate()
		{
			if (isInitialized())
				control.Invalidate();
		}

		public void Invalidate(float left, float top, float width, float height)
		{
			Invalidate(new RectangleF(left, top, width, height));
		}

		public void Invalidate(RectangleF rect)
		{
			// Rounded outwards so that a fractional edge is still repainted.
			if (isInitialized())
				control.Invalidate(Rectangle.FromLTRB((int)Math.Floor(rect.Left), (int)Math.Floor(rect.Top),
					(int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom)));
		}

		public void Update()
		{
			if (isInitialized())
				control.Update();
		}

		public void Scroll(int dx, int dy, Rectangle scrollRect, Rectangle clipRect)
		{
			Scroll((float)dx, (float)dy, scrollRect, clipRect);
		}

		/// <summary>
		/// The scrolled area is painted again at its new position, so only the clip rectangle is
		/// invalidated.
		/// </summary>
		public void Scroll(float dx, float dy, RectangleF scrollRect, RectangleF clipRect)
		{
			Invalidate(clipRect);
		}

		/// <summary>
		/// The caller must dispose the returned graphics.
		/// </summary>
		public HybridGraphics CreateGraphics()
		{
			return new HybridGraphics(control.CreateGraphics(), GraphicsType.GdiPlus, true);
		}

		public HybridGraphics CreateMetricsGraphics()
		{
			return CreateGraphics();
		}

		public bool isInitialized()
		{
			return control.IsHandleCreated;
		}

		public Cursor Cursor
		{
			get { return control.Cursor; }
			set { control.Cursor = value; }
		}

		public IMouseCapturer MouseCapturer
		{
			get { return mouseCapturer; }
			set { mouseCapturer = value; }
		}
	}
}
