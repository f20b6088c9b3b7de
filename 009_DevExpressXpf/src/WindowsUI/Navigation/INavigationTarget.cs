/*
 * Navigates a supported target, optionally saving the step to the journal.
 */
namespace DevExpress.Xpf.WindowsUI.Navigation {
	public interface INavigationTarget {
		void Navigate(object target, object source, object param, bool saveToJournal);
		bool IsSupported(object target);
	}
}
