/*
 * Gives every IPlotInteractor member an empty default, so an interactor overrides only what it
 * needs, as AxisIntervalChooser does for mouse and paint handling.
 */
using System.Windows.Forms;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
  public class PlotInteractorAdapter : IPlotInteractor
  {
    public virtual void	Paint(HybridGraphics g, System.Drawing.RectangleF paintRect)
    {
    }

    public virtual bool mouseEnter(bool handled)
    {
      // Returning false reports the event as not handled. Every input handler here does the same.
      return false;
    }

    public virtual bool mouseLeave(bool handled)
    {
      return false;
    }

    public virtual bool mouseMove(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      return false;
    }

    public virtual bool mouseUp(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      return false;
    }

    public virtual bool mouseDown(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      return false;
    }

    public virtual bool keyDown(KeyEventArgs ke)
    {
      return false;
    }

    public virtual bool keyUp(KeyEventArgs ke)
    {
      return false;
    }

    public virtual bool keyPress(KeyPressEventArgs kpe)
    {
      return false;
    }

    public virtual void gotFocus()
    {
    }

    public virtual void lostFocus()
    {
    }

    public virtual Cursor getCursor(int cursorPosX, int cursorPosY)
    {
      // No cursor of its own is supplied by default.
      return null;
    }

    public virtual void plotChanged()
    {
    }

    public virtual bool allowScaleChange()
    {
      // By default the interactor permits scale changes and scrolling on either axis.
      return true;
    }

    public virtual bool canScroll(AxisType axisType)
    {
      return true;
    }

    public virtual void startScroll(AxisType axisType)
    {
    }

    public virtual void endScroll(AxisType axisType)
    {
    }

		public virtual void Start()
		{
		}

		public virtual void Stop()
		{
		}
  }
}
