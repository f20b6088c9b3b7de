/*
 * Lets the user drag across the plot area to select value ranges along one axis, and keeps those
 * ranges in a list that it paints as bands. OnMouseDown records the anchor value, OnMouseMove
 * clamps the pointer to the plot area and tracks the current value, and OnMouseUp stores the range
 * ordered low to high and raises Selecting. TryRemoveOverlap removes an existing range when a
 * press or drag lands inside it. While a press is active, the programmatic setters do nothing, and
 * host.fe(true) and fe(false) bracket each press.
 */
namespace Plots
{

	public class RangeSelector : global::Plots.InteractionHandler
	{
		private global::ChartHost host;
		protected global::AxisOrientation orientation;
		protected global::Plots.ScalarAxisBase axisScaler;
		/// <summary>
		/// True from an accepted mouse down until mouse up; while it is set, SetSelections,
		/// SetSelection and ClearSelections return without changes.
		/// </summary>
		protected bool isActive;
		/// <summary>
		/// Axis values, not pixels: the press point and the latest pointer position, both converted
		/// by PositionToValue.
		/// </summary>
		protected double anchorValue;
		protected double currentValue;
		protected bool isPressed;
		protected bool isDragged;
		private bool multiSelect;

		public event global::SelectionHandler Selecting;

		public event global::SelectionHandler Selected;

		public global::PlotCore.AxisRange[] GetSelections()
		{
			global::PlotCore.AxisRange[] result = new global::PlotCore.AxisRange[this.selections.Count];
			this.selections.CopyTo(result);
			return result;
		}

		public global::PlotCore.AxisRange GetLastSelection()
		{
			if (this.selections.Count > 0)
			{
				return (global::PlotCore.AxisRange)this.selections[this.selections.Count - 1];
			}

			// A default AxisRange when no selection exists.
			return default(global::PlotCore.AxisRange);
		}

		/// <summary>
		/// Replaces the list with the given ranges in order and calls gw on the host.
		/// </summary>
		public void SetSelections(global::PlotCore.AxisRange[] ranges)
		{
			if (this.isActive)
			{
				return;
			}

			this.selections.Clear();
			for (int index = 0; index < ranges.Length; index++)
			{
				this.selections.Add(ranges[index]);
			}

			this.host.gw();
		}

		public void SetSelection(global::PlotCore.AxisRange range)
		{
			if (this.isActive)
			{
				return;
			}

			this.selections.Clear();
			this.selections.Add(range);
			this.host.gw();
		}

		public void ClearSelections()
		{
			if (this.isActive)
			{
				return;
			}

			this.selections.Clear();
			this.host.gw();
		}

		protected virtual void RaiseSelecting(global::Plots.SelectionEventArgs args)
		{
			if (this.Selecting != null)
			{
				this.Selecting(this, args);
			}
		}

		protected virtual void RaiseSelected(global::Plots.SelectionEventArgs args)
		{
			if (this.Selected != null)
			{
				this.Selected(this, args);
			}
		}

		/// <summary>
		/// Holds AxisRange values boxed in an ArrayList, so readers cast each item back; the last
		/// entry is the one added most recently.
		/// </summary>
		protected global::System.Collections.ArrayList selections = new global::System.Collections.ArrayList();
		public RangeSelector(global::ChartHost host, global::Plots.ScalarAxisBase axis)
		{
			this.host = host;
			this.orientation = axis.Kind;
			this.axisScaler = axis;
		}

		/// <summary>
		/// axisScaler is set only for an XyCurve, where orientation 0 takes its X host and any
		/// other value its Y host; for other curves it stays null.
		/// </summary>
		public RangeSelector(global::ChartHost host, global::AxisOrientation orientation, global::CurveHost curve)
		{
			this.selections = new global::System.Collections.ArrayList();
			this.host = host;
			this.orientation = orientation;
			if (curve is global::Plots.XyCurve)
			{
				if ((int)orientation == 0)
				{
					this.axisScaler = ((global::Plots.XyCurve)curve).GetXHost();
				}
				else
				{
					this.axisScaler = ((global::Plots.XyCurve)curve).GetYHost();
				}
			}
		}

		/// <summary>
		/// Handles a press or drag that lands inside an existing range, with both ends inclusive,
		/// by removing that range. A press inside a range turns into a drag from the range's low
		/// end to the press value. Example: with a range of [2,5], a press at 3 removes it and sets
		/// anchor 2 and current value 3. A drag whose current value enters a range only removes
		/// that range. Returns true when the caller should call gw.
		/// </summary>
		protected bool TryRemoveOverlap()
		{
			if (this.isDragged || this.isPressed)
			{
				for (int index = 0; index < this.selections.Count; index++)
				{
					global::PlotCore.AxisRange range = (global::PlotCore.AxisRange)this.selections[index];
					if (this.isPressed && this.anchorValue >= range.J() && this.anchorValue <= range.c())
					{
						this.selections.RemoveAt(index);
						this.currentValue = this.anchorValue;
						this.isDragged = true;
						this.anchorValue = range.J();
						return true;
					}

					if (this.isDragged && this.currentValue >= range.J() && this.currentValue <= range.c())
					{
						this.selections.RemoveAt(index);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Converts both values to pixels with PositionIndex and passes a band across the full plot
		/// height (orientation 0) or full width to GdiNative.I, using the handle from Pv, which
		/// goes to ew afterwards.
		/// </summary>
		protected void DrawRange(global::PlotCore.DrawContext context, double start, double end)
		{
			int left;
			int top;
			int width;
			int height;
			global::Plots.PlotControl control = this.host.gL();
			global::System.Drawing.RectangleF area = control.PlotArea;
			if ((int)this.orientation == 0)
			{
				top = (int)area.Top;
				height = (int)area.Height;
				left = this.axisScaler.PositionIndex(start);
				width = this.axisScaler.PositionIndex(end) - left;
			}
			else
			{
				left = (int)area.Left;
				width = (int)area.Width;
				top = this.axisScaler.PositionIndex(start);
				height = this.axisScaler.PositionIndex(end) - top;
			}

			global::System.IntPtr hdc = context.Pv();
			global::GdiNative.I(hdc, left, top, width, height, 5570569);
			context.ew(hdc);
		}

		public override bool OnMouseDown(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			if (handled)
			{
				return false;
			}

			// Without Ctrl, or without multiSelect, a new press starts a fresh set of selections.
			if ((modifiers & global::System.Windows.Forms.Keys.Control) == 0 || !this.multiSelect)
			{
				if (this.selections.Count > 0)
				{
					this.selections.Clear();
					this.host.gw();
				}
			}

			global::System.Drawing.PointF point = new global::System.Drawing.Point(args.X, args.Y);
			global::Plots.PlotControl control = this.host.gL();
			if (control.PlotArea.Contains(point))
			{
				if ((int)this.orientation == 0)
				{
					// The position is offset by 0.5 before conversion, as in OnMouseMove.
					this.anchorValue = this.axisScaler.PositionToValue(point.X + 0.5);
				}
				else
				{
					this.anchorValue = this.axisScaler.PositionToValue(point.Y + 0.5);
				}

				this.isPressed = true;
				this.isDragged = false;
				this.isActive = true;
				if (this.TryRemoveOverlap())
				{
					this.host.gw();
				}

				// fe(true) here is paired with fe(false) in OnMouseUp.
				this.host.fe(true);
				return true;
			}

			return false;
		}

		public override bool OnMouseMove(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			if (!this.isPressed || !this.isActive)
			{
				return false;
			}

			bool wasDragged = this.isDragged;
			double previousValue = this.currentValue;
			global::Plots.PlotControl control = this.host.gL();
			global::System.Drawing.RectangleF area = control.PlotArea;
			int position;
			// Clamps to the plot area. Example: an X of 10 with the area's Left at 40 uses 40.
			if ((int)this.orientation == 0)
			{
				if (args.X < area.Left)
				{
					position = (int)area.Left;
				}
				else if (args.X > area.Right)
				{
					position = (int)area.Right;
				}
				else
				{
					position = args.X;
				}
			}
			else if (args.Y < area.Top)
			{
				position = (int)area.Top;
			}
			else if (args.Y > area.Bottom)
			{
				position = (int)area.Bottom;
			}
			else
			{
				position = args.Y;
			}

			this.currentValue = this.axisScaler.PositionToValue(position + 0.5);
			this.isDragged = true;
			if (this.TryRemoveOverlap())
			{
				this.host.gw();
			}
			else
			{
				using (global::PlotCore.DrawContext context = this.host.gx())
				{
					if (context != null)
					{
						// Draws only the span from the previous current value to the new one; the
						// first move of a drag starts from the anchor instead.
						this.DrawRange(context, wasDragged ? previousValue : this.anchorValue, this.currentValue);
					}
				}
			}

			// Selected is raised on every move with the range ordered low to high. Example: anchor
			// 8 and current value 3 give [3, 8].
			global::PlotCore.AxisRange range = new global::PlotCore.AxisRange(global::System.Math.Min(this.anchorValue, this.currentValue), global::System.Math.Max(this.anchorValue, this.currentValue));
			global::Plots.SelectionEventArgs selectionArgs = new global::Plots.SelectionEventArgs(true, range);
			this.RaiseSelected(selectionArgs);
			return true;
		}

		public override bool OnMouseUp(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			if (!this.isActive)
			{
				return false;
			}

			// A click without a drag adds nothing.
			if (this.isPressed && this.isDragged)
			{
				global::PlotCore.AxisRange range = new global::PlotCore.AxisRange(global::System.Math.Min(this.anchorValue, this.currentValue), global::System.Math.Max(this.anchorValue, this.currentValue));
				this.selections.Add(range);
				// The args start with Handled set to true, so the range stays only if a Selecting
				// handler sets Handled to false; with no handler the range is removed.
				global::Plots.SelectionEventArgs selectionArgs = new global::Plots.SelectionEventArgs(true, range);
				this.RaiseSelecting(selectionArgs);
				if (selectionArgs.Handled)
				{
					this.selections.Remove(range);
					this.host.gw();
				}
			}

			this.host.fe(false);
			// All press and drag state is reset whether or not a range was kept.
			this.isPressed = this.isDragged = false;
			this.isActive = false;
			return true;
		}

		/// <summary>
		/// Draws the stored selections first, then the drag in progress from anchor to current
		/// value.
		/// </summary>
		public override void Paint(global::PlotCore.DrawContext context, global::System.Drawing.RectangleF bounds)
		{
			for (int index = 0; index < this.selections.Count; index++)
			{
				global::PlotCore.AxisRange range = (global::PlotCore.AxisRange)this.selections[index];
				this.DrawRange(context, range.J(), range.c());
			}

			if (this.isPressed && this.isDragged)
			{
				this.DrawRange(context, this.anchorValue, this.currentValue);
			}
		}
	}
}
