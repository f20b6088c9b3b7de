/*
 * Wizard page model for the native resource tracker choice. The constructor sets the title and
 * help topic, and the virtual EnableResourceTracker flag holds the decision.
 */
using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineResourcesViewModel : WizardPageViewModel
    {

		public DefineResourcesViewModel()
		{
			this.PageTitle = "Decide on the native resource tracker";
			this.HelpTopic = "GaltaVan.NetMemProfiler.NativeResourcesTracker";
        }

		public virtual Boolean EnableResourceTracker { get; set; }
    }

}
