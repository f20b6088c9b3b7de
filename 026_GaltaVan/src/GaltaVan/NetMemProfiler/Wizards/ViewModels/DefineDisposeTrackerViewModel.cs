/*
 * Wizard page model for the dispose tracker choice. The constructor sets the title and help topic,
 * and the virtual EnableDisposeTracker flag holds the decision for the POCO proxy.
 */
using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineDisposeTrackerViewModel : WizardPageViewModel
    {

		public DefineDisposeTrackerViewModel()
		{
			this.PageTitle = "Decide on the dispose tracker";
			this.HelpTopic = "GaltaVan.NetMemProfiler.DisposeTracker";
        }

		public virtual Boolean EnableDisposeTracker { get; set; }
    }
}
