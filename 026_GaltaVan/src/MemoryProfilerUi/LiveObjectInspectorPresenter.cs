/*
 * Holds parts of three presenters. The profiling options presenter attaches to its host's events
 * and to the process-wide ProfilerSettings.EditionChanged event. When built, and again on each
 * edition change, it passes each production profiling type false under the Standard edition and
 * true otherwise. WPF, Silverlight and Windows Store types get false when the environment checks
 * fail. Dispose detaches the static handler. The summary presenter only keeps its content. The
 * tasks presenter pushes each task's state to w when tasks change, records the selection from
 * events, and answers Selection from i, or null.
 */
namespace MemoryProfilerUi
{
	using System;
	using System.Windows.Forms;
	using DevExpress.XtraBars;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraGrid.Views.Base;
	using DevExpress.XtraTreeList;
	using DevExpress.XtraTreeList.Nodes;
	using InvalidOperationException=System.InvalidOperationException;
	using DevExpress.Utils;
	using GaltaVan.Metadata.Managed;
	using GaltaVan.Diagnostics;
	using GaltaVan.Profiler;
	internal sealed partial class ProfilingOptionsPresenter : PresenterBase
    {
        /// <summary>
        /// UpdateProductionOptions is called directly here so the options match the current edition
        /// even before any EditionChanged event arrives.
        /// </summary>
        internal ProfilingOptionsPresenter(ParentPresenter parent, StartHost host) :
            base(parent, host.g)
        {
            this.G = host;
            this.G.f += new EventHandler<ER>(QQ);
            this.G.G += new EventHandler<Ec>(Qp);
            this.G.R += new EventHandler<Et>(QA);
            // A static event keeps a reference to this presenter until Dispose removes the
            // handler.
            ProfilerSettings.EditionChanged += new EventHandler(OnEditionChanged);
            this.UpdateProductionOptions();
            // A null or empty presentation host counts as absent, and WPF is then passed false.
            if (string.IsNullOrEmpty(this.E.RetrieveWpfPresentationHost()))
            {
                this.G.aa(ProfilingType.WPF, false);
            }
            if (!parent.j.CanProfileSilverlight)
            {
                this.G.aa(ProfilingType.Silverlight, false);
            }
            if (!parent.j.CanProfileWinStore)
            {
                this.G.aa(ProfilingType.WinStore, false);
            }
            this.G.K = this.E.IsVisualStudio;
            this.Qe();
            this.G.Vt(bf.CC());
            this.Qi();
        }
        
        private void OnEditionChanged(object sender, EventArgs e)
        {
            // The update is queued through the sync invoker with BeginInvoke instead of being
            // called directly, so the code raising the event does not wait for it.
            this.E.SyncInvoker.BeginInvoke(new MethodInvoker(this.UpdateProductionOptions), null);
        }

        /// <summary>
        /// The Standard edition passes false for both production types, sets the text that marks
        /// the feature as Professional only, and returns early. Every other edition passes true and
        /// sets the plain text.
        /// </summary>
        private void UpdateProductionOptions()
        {
            if (ProfilerSettings.Edition == ProfilerEdition.Standard)
            {
                this.G.aa(ProfilingType.ProductionNET, false);
                this.G.aa(ProfilingType.ProductionNative, false);
                this.G.p = "Production code profiling (Professional edition only)";
                return;
            }
            this.G.aa(ProfilingType.ProductionNET, true);
            this.G.aa(ProfilingType.ProductionNative, true);
            this.G.p = "Production code profiling";
        }
        
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            this.Qi();
        }
        
        protected internal override void YS()
        {
            base.YS();
            this.Qi();
        }

        public override void Dispose()
        {
            // Removing a fresh delegate works because delegates compare equal by target and
            // method. Without this line the static event would keep the disposed presenter
            // reachable.
            ProfilerSettings.EditionChanged -= new EventHandler(OnEditionChanged);
            base.Dispose();
        }
    }
    internal sealed partial class SummaryPresenter : PresenterBase
    {
        internal SummaryPresenter(ParentPresenter parent, SummaryContent content)
            : base(parent, content.g)
        {
            this.p = content;
        }

        protected internal override void YY()
        {
            base.YY();
        }
    }
    internal sealed partial class TasksPresenter : PresenterBase, s.yh
    {
        private void OnTaskNotification(object sender, Ej args)
        {
            this.i.Ya(args.h);
        }

        private void OnSelectionChanged(object sender, Ef args)
        {
            this.B = args.B;
        }
        
        private void OnTasksChanged(object sender, EventArgs args)
        {
            this.RefreshTasks();
        }

        protected internal override void YS()
        {
            base.YS();
            this.iE();
        }

        /// <summary>
        /// Does nothing while i is null. Otherwise it pairs each task from i.Qy with the state i
        /// reports for it and hands both to w.aY.
        /// </summary>
        private void RefreshTasks()
        {
            if (this.i != null)
            {
                foreach (s.LZ task in this.i.Qy())
                {
                    s.yT state = this.i.Yt(task);
                    this.w.aY(task, state);
                }
            }
        }

        /// <summary>
        /// Null while i is unset; otherwise the value comes from i.QK.
        /// </summary>
        public s.LB Selection
        {
            get
            {
                if (this.i == null)
                {
                    return null;
                }
                return this.i.QK();
            }
        }
        
        static TasksPresenter()
        {
            // The logger is looked up once for the type and shared by all instances.
            TasksPresenter.b = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");
        }
    }
}
