/*
 * Base for plot interaction handlers, in which every hook is a virtual method that does nothing,
 * so a subclass overrides only the events it needs. The input handlers, TrySelect and TryFocus
 * return false by default, the default cursor is null, and CanDeactivate and CanChangeState allow
 * every change.
 */
namespace Plots
{

	public class InteractionHandler : global::InteractionBase
	{
		public virtual void Paint(global::PlotCore.DrawContext context, global::System.Drawing.RectangleF bounds)
		{
		}

		public virtual bool TrySelect(bool select)
		{
			return false;
		}

		public virtual bool TryFocus(bool focus)
		{
			return false;
		}

		/// <summary>
		/// Overrides receive a handled flag; RangeSelector's OnMouseDown returns false without
		/// acting when the flag is true.
		/// </summary>
		public virtual bool OnMouseMove(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			return false;
		}

		public virtual bool OnMouseUp(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			return false;
		}

		public virtual bool OnMouseDown(global::System.Windows.Forms.MouseEventArgs args, global::System.Windows.Forms.Keys modifiers, bool handled)
		{
			return false;
		}

		public virtual bool OnKeyDown(global::System.Windows.Forms.KeyEventArgs args)
		{
			return false;
		}

		public virtual bool OnKeyUp(global::System.Windows.Forms.KeyEventArgs args)
		{
			return false;
		}

		public virtual bool OnKeyPress(global::System.Windows.Forms.KeyPressEventArgs args)
		{
			return false;
		}

		public virtual void OnLostFocus()
		{
		}

		public virtual void OnGotFocus()
		{
		}

		/// <summary>
		/// Returns null by default; RangeSelector does not override it.
		/// </summary>
		public virtual global::System.Windows.Forms.Cursor GetCursor(int x, int y)
		{
			return null;
		}

		public virtual void OnEnter()
		{
		}

		public virtual bool CanDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Allows any state change by default; an override can return false to refuse one.
		/// </summary>
		public virtual bool CanChangeState(global::AxisOrientation state)
		{
			return true;
		}

		public virtual void OnStateEntering(global::AxisOrientation state)
		{
		}

		public virtual void OnStateLeaving(global::AxisOrientation state)
		{
		}

		public virtual void OnActivated()
		{
		}

		public virtual void OnDeactivated()
		{
		}

		public InteractionHandler()
		{
		}
	}
}
