/*
 * Panel that keeps one edge-docked child at a fixed fraction of its client size, beside a
 * fill-docked child. Adding or removing a child marks the roles stale, and the next layout rescans
 * the children for the first Splitter, the first edge-docked control and the first fill-docked
 * control. Each layout then works in one of two ways. If the layout was raised for some other
 * control, it resizes the edge control from the stored ratio. If the layout was raised for the
 * edge control itself, it reads the ratio back from that control's current size.
 */
using System.Windows.Forms;
using System.Drawing;

namespace GaltaVan.UI
{
	public class SplitPanel : Panel
	{
		public SplitPanel()
		{

		}

		double ratio = 0.5;

		Control edgeControl;
		Control fillControl;
		Splitter splitter;

		/// <summary>
		/// Only an add or a remove sets this; changing Dock on an existing child does not cause a
		/// rescan.
		/// </summary>
		bool needUpdate = false;

		private void UpdateControls()
		{
			if (needUpdate)
			{
				splitter = null;
				edgeControl = null;
				fillControl = null;

				foreach (Control ctrl in Controls)
				{
					if (ctrl is Splitter)
					{
						if (splitter == null)
							splitter = (Splitter)ctrl;
					}
					else if (ctrl.Dock == DockStyle.Left ||
						ctrl.Dock == DockStyle.Right ||
						ctrl.Dock == DockStyle.Top ||
						ctrl.Dock == DockStyle.Bottom)
					{
						if (edgeControl == null)
							edgeControl = ctrl;
					}
					else if (ctrl.Dock == DockStyle.Fill)
					{
						if (fillControl == null)
							fillControl = ctrl;
					}
				}

				needUpdate = false;
			}
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			needUpdate = true;
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);
			needUpdate = true;
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			UpdateControls();

			if (edgeControl != null && fillControl != null && edgeControl.Visible && fillControl.Visible)
			{
				Size clientSize = ClientSize;
				if (splitter != null)
				{
					if (edgeControl.Dock == DockStyle.Left || edgeControl.Dock == DockStyle.Right)
						clientSize.Width -= splitter.Width;
					else
						clientSize.Height -= splitter.Height;
				}

				// Example: client width 604 with a 4-pixel splitter leaves 600, and ratio 0.5 sets
				// the edge control's width to 300.
				if (levent.AffectedControl != edgeControl)
				{
					if (edgeControl.Dock == DockStyle.Left || edgeControl.Dock == DockStyle.Right)
						edgeControl.Width = (int)(clientSize.Width * ratio);
					else
						edgeControl.Height = (int)(clientSize.Height * ratio);
				}
				else
				{
					// Restore ratio
					if (edgeControl.Dock == DockStyle.Left || edgeControl.Dock == DockStyle.Right)
						ratio = ((double)edgeControl.Width / (double)clientSize.Width);
					else
						ratio = ((double)edgeControl.Height / (double)clientSize.Height);
				}
			}

			base.OnLayout(levent);
		}
	}
}
