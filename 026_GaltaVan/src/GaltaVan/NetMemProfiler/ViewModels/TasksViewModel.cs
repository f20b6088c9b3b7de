/*
 * Holds the task panel state: the available guides, the commands for activating or deactivating a
 * guide and for clicking a step, and the observable collection of task groups. Instances come from
 * the Create factory, which builds the POCO view model.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;

using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler.Guides;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class TasksViewModel : ProfilerViewModelBase
	{
		/// <summary>
		/// The factory is built once and reused for every call to Create.
		/// </summary>
		public static readonly Func<TasksViewModel> Create = ViewModelSource.Factory<TasksViewModel>( () => new TasksViewModel() );

		protected TasksViewModel()
		{ 
            // The collection is created once here and its setter is private, so consumers change
            // its contents rather than replace it.
            this.TaskGroups = new BulkObservableCollection<TasksGroup>(); 
		}

        public virtual IProfilerGuide[] AvailableGuides { get; set; }

        public DelegateCommand<IProfilerGuide> GuideActivatedCommand { get; set; }

        public DelegateCommand<IProfilerGuide> GuideDeactivatedCommand { get; set; }

        public DelegateCommand<ProfilerGuideStep> StepClickCommand { get; set; }

        public BulkObservableCollection<TasksGroup> TaskGroups { get; private set; }

		/// <summary>
		/// Virtual, so a derived or generated type can supply the service; this body returns null.
		/// </summary>
		protected internal virtual IMessageBoxService MessageBoxService => null;

		/// <summary>
		/// Adds nothing beyond the base disposal.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
