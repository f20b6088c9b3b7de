using System;
using System.Windows;
using Magnifier;
using GaltaVan.NetMemProfiler.Visualization;

namespace Magnifier
{
	/// <summary>
	/// Places each child at the vertical offset given by its attached O property,
	/// centered on that offset and indented by its left margin.
	/// </summary>
	public class OffsetPanel : System.Windows.Controls.Panel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OffsetPanel"/> class.
		/// </summary>
		public OffsetPanel()
		{
		}
		/// <summary>
		/// The position property attribute
		/// </summary>
		public static readonly DependencyProperty OProperty =
			DependencyProperty.RegisterAttached("O", typeof(double), typeof(OffsetPanel),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

		/// <summary>
		/// Gets the O attribut of the specified object.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>The value of the O attribute for this object.</returns>
		public static double GetO(DependencyObject obj)
		{
			return (double)obj.GetValue(OProperty);
		}

		/// <summary>
		/// Sets the O attribute for the specified object.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="value">The value.</param>
		public static void SetO(DependencyObject obj, double value)
		{
			obj.SetValue(OProperty, value);
		}

		/// <summary>
		/// Every child is measured with the full available size. The returned height is 0 because
		/// children are placed by offset rather than stacked. The width is the widest child plus
		/// its left and right margins.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			double maxWidth = 0.0;

			foreach (UIElement element in this.InternalChildren)
			{
				element.Measure(availableSize);
				double width = element.DesiredSize.Width;
				FrameworkElement fe = element as FrameworkElement;
				if (fe != null)
					width += fe.Margin.Left + fe.Margin.Right;
				maxWidth = Math.Max(width, maxWidth);
			}

			return new Size(maxWidth, 0);
		}

		/// <summary>
		/// Each child is centered vertically on its O value: O = 100 with a desired height of 20
		/// puts its top at 90. Only the left margin shifts it horizontally.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			foreach (UIElement o in this.Children)
			{
				double YPos = GetO(o);

				System.Windows.Size desiredSize = o.DesiredSize;
				o.Arrange(new Rect(0.0, YPos - desiredSize.Height / 2, desiredSize.Width, desiredSize.Height));
			}
			return arrangeBounds;
		}
	}
}

namespace GaltaVan.NetMemProfiler
{
	public class GraphViewProvider : IGraphViewProvider
	{
		public static IGraphViewProvider Create()
		{
			return new GraphViewProvider();
		}

		#region IGraphViewProvider Members

		/// <summary>
		/// The host is moved to index 0 because WinForms docks controls in reverse z-order. That
		/// way Fill takes only the space left by the container's other docked controls.
		/// </summary>
		public IDualGraphView CreateDualGraphView(System.Windows.Forms.ContainerControl container)
		{
			System.Windows.Forms.Integration.ElementHost host = new System.Windows.Forms.Integration.ElementHost();
			host.Dock = System.Windows.Forms.DockStyle.Fill;
			GraphControl graphView = new GraphControl();

			// The WinForms container's command bindings are applied before the WPF view is hosted.
			graphView.ApplyCommandBindings(GaltaVan.UI.UICommandManager.GetContainerCommandBindings((System.Windows.Forms.Control)container));
			host.Child = graphView;
			host.Dock = System.Windows.Forms.DockStyle.Fill;
			container.Controls.Add(host);
			container.Controls.SetChildIndex(host, 0);
			host.BackColor = System.Drawing.SystemColors.Window;
			if (GaltaVan.Diagnostics.ExceptionManager.HandleDomainExceptions)
				DomainExceptionHandler.Install();
			return graphView;
		}

		#endregion
	}
}
