/*
 * Navigate overload choosing whether the step is saved to the journal.
 */
namespace DevExpress.Xpf.WindowsUI {
	interface ISupportNavigationJournal {
		void Navigate(object source, object param, bool saveToJournal);
	}
}
