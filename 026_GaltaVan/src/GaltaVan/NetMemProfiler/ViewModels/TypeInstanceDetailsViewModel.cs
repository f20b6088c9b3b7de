/*
 * A details screen for one type instance. The constructor sets the header and creates every child
 * panel: issues, an instance graph flagged as such, fields, referrers, references, a root graph
 * list keyed by TypeInstanceId, and call stack frames. These panels are therefore never null, and
 * their private setters keep them as the same objects. SelectedInstance and LayoutName raise
 * change notifications only when their value changes. MainProgress is not created here; code in
 * the assembly assigns it through the internal setter, and it stays null until then.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    using DevExpress.Mvvm.POCO;
    using GaltaVan.Mvvm;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;

    using GaltaVan.Rpc;

    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Visualization.ViewModels;
    using GaltaVan.NetMemProfiler.Visualization;
    using GaltaVan.Diagnostics;

    public class TypeInstanceDetailsViewModel : DetailsViewModel
    {
        /// <summary>
        /// Starts at the type's default value, so assigning that same default raises no
        /// notification, because the setter compares with !=.
        /// </summary>
        TypeInstanceId selectedInstance = default(TypeInstanceId);

        public TypeInstanceDetailsViewModel()
        {
            this.Header = "Instance details";
            this.IssuesAndInfo = new AnalysisIssueAndInfoViewModel();
            // The object initializer sets IsInstanceGraph right after construction, before the
            // property is assigned, so no reader sees the graph without the flag.
            this.InstanceGraph = new DualGraphViewModel() { IsInstanceGraph = true };
            this.Fields = new FieldsViewModel();
            this.Referrers = new ReferrersViewModel();
            this.References = new ReferencesViewModel();
            this.RootGraphList = new RootGraphListViewModel<TypeInstanceId>();
            this.CallStackFrames = new CallStackFramesViewModel();
        }

        public TypeInstanceId SelectedInstance
        {
            get { return this.selectedInstance; }
            set
            {
                if (this.selectedInstance != value)
                {
                    this.selectedInstance = value;
                    this.RaisePropertyChanged(nameof(this.SelectedInstance));
                }
            }
        }

        public DualGraphViewModel InstanceGraph { get; private set; }

        public AnalysisIssueAndInfoViewModel IssuesAndInfo { get; private set; }

        public FieldsViewModel Fields { get; private set; }

        public ReferrersViewModel Referrers { get; private set; }

        public ReferencesViewModel References { get; private set; }
        public RootGraphListViewModel<TypeInstanceId> RootGraphList { get; private set; }

        public CallStackFramesViewModel CallStackFrames { get; private set; }

        private string layoutName;
        public string LayoutName
        {
            get => this.layoutName;
            set
            {
                // String != compares by value, so assigning an equal string or null over null
                // raises nothing.
                if (this.layoutName != value)
                {
                    this.layoutName = value;
                    this.RaisePropertyChanged(nameof(this.LayoutName));
                }
            }
        }

        public ProgressViewModel MainProgress { get; internal set; }
    }
}
