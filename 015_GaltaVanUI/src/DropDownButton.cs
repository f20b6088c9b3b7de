/*
 * A button that, once a focus tracker is set, reports each WM_SETFOCUS it receives to that
 * tracker, passing WParam, which holds the window that lost focus.
 */
namespace GaltaVan.UI
{
	using System.Windows.Forms;

	public class DropDownButton : Button, IFocusedDropDown
	{
        private IFocusTracker tracker = null;

        #region IFocusedDropDown Members

        public void SetFocusTracker(IFocusTracker tracker)
        {
            this.tracker = tracker;
        }
        #endregion

        protected override void WndProc(ref Message msg)
        {
            // The base class handles the message before the tracker is told.
            base.WndProc(ref msg);
            if (tracker != null)
            {
                if (msg.Msg == WindowsMessageConstants.WM_SETFOCUS)
                    tracker.NewFocusWindow(msg.WParam);
            }
        }
    }
}
