/*
 * Internal journal with change notification and a navigate overload taking a parent view model.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.WindowsUI.Navigation {
    internal interface IJournalEx : IJournal, INotifyPropertyChanged {
        void Navigate(object source, object param, object parentViewModel, bool saveToJournal);
    }
}
