/*
 * Holds the state of the leak-assertions window: the nested assertions view model, the
 * All/Selected toggle, and the label and enabled flag for the Selected option. Its presenter sets
 * these values, and the dialog result sets them when the window closes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class LeakAssertionsWindowViewModel : ObservableBase
    {
        /// <summary>
        /// Build instances through ViewModelSource so the virtual properties raise change
        /// notifications; the constructor is protected for that reason.
        /// </summary>
        public static LeakAssertionsWindowViewModel Create()
        {
            return ViewModelSource.Create(() => new LeakAssertionsWindowViewModel());
        }

        protected LeakAssertionsWindowViewModel()
        {
            Assertions = LeakAssertionsViewModel.Create();
        }

        public LeakAssertionsViewModel Assertions { get; }

        public virtual ShowAssertions ShowAssertions { get; set; }

        public virtual bool ShowSelectedAssertionsEnabled { get; protected internal set; }

        public virtual string ShowSelectedAssertionsText { get; protected internal set; }

        public virtual bool? DialogResult { get; set; }

        public void Close()
        {
            DialogResult = true;
        }
    }
}
