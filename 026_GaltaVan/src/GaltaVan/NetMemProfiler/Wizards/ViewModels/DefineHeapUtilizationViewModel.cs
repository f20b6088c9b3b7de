/*
 * Wizard page model for the heap utilization tracker choice. The constructor sets the title and
 * help topic, and the virtual EnableHeapUtilization flag holds the decision.
 */
using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineHeapUtilizationViewModel : WizardPageViewModel
    {

		public DefineHeapUtilizationViewModel()
		{
			this.PageTitle = "Decide on the heap utilization tracker";
			this.HelpTopic = "GaltaVan.NetMemProfiler.HeapUtilizationTracker";
        }

		public virtual Boolean EnableHeapUtilization { get; set; }
	}
}
