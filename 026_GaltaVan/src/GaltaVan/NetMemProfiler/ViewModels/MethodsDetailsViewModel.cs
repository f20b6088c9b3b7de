using System;
using System.Linq.Expressions;
using System.Windows.Input;
using DevExpress.Mvvm.POCO;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The details of the methods selected on the call stacks/methods page: the call stacks that
    /// allocate through them. The presenter fills the entries and hands in the commands.
    /// </summary>
    public class MethodsDetailsViewModel : ScreenViewModel
    {
        /// <summary>
        /// Protected so that instances come from Create, whose POCO subclass raises change
        /// notification for the virtual properties.
        /// </summary>
        protected MethodsDetailsViewModel(FieldCaptions fieldCaptions)
        {
            this.FieldCaptions = fieldCaptions;
            this.ProgressView = new ProgressViewModel();
            this.DetailsEntries = new BulkObservableCollection<CallStackDetailsItem>();
        }

        public static MethodsDetailsViewModel Create(FieldCaptions fieldCaptions)
        {
            Expression<Func<FieldCaptions, MethodsDetailsViewModel>> expression =
                fc => new MethodsDetailsViewModel(fc);
            return ViewModelSource.Factory(expression).Invoke(fieldCaptions);
        }

        public FieldCaptions FieldCaptions { get; private set; }

        public ProgressViewModel ProgressView { get; private set; }

        public ProfilerPresenterSettings ViewSettings { get; set; }

        public BulkObservableCollection<CallStackDetailsItem> DetailsEntries { get; private set; }

        public virtual ComparedInstanceSetCallStack SelectedCallStack { get; set; }

        public virtual string LayoutName { get; set; }

        public virtual bool ResourceTrackerEnabled { get; set; }

        public ICommand ShowDetailsCommand { get; set; }

        public ICommand ShowTypeOrResourceDetailsCommand { get; set; }

        public ICommand ActivatedCommand { get; set; }
    }
}
