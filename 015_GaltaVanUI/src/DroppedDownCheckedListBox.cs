/*
 * A checked list box that reports WM_SETFOCUS, with the handle of the window losing focus, to its
 * focus tracker before normal processing. Without a tracker it behaves like a plain
 * CheckedListBox.
 */
namespace GaltaVan.UI
{
    using System.Windows.Forms;

	public class DroppedDownCheckedListBox : CheckedListBox, IFocusedDropDown
	{
        IFocusTracker tracker;

        void IFocusedDropDown.SetFocusTracker(IFocusTracker tracker)
        {
            this.tracker = tracker;
        }

        protected override void WndProc(ref Message m)
        {
            if (tracker != null)
            {
                if (m.Msg == WindowsMessageConstants.WM_SETFOCUS)
                    tracker.NewFocusWindow(m.WParam);
            }

            base.WndProc(ref m);
        }
	}
}
