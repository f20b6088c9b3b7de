/*
 * Wizard page model for an instance tracking choice. The constructor fixes the page title and help
 * topic, and InstanceTracking is a plain settable property with no checks.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineAttachInstanceTrackingViewModel : WizardPageViewModel
    {

		public DefineAttachInstanceTrackingViewModel()
		{
			this.PageTitle = "Decide on instance tracking";
			this.HelpTopic = "GaltaVan.NetMemProfiler.InstanceTrackingSettings";
        }

        public InstanceTracking InstanceTracking { get; set; }
    }
}
