/*
 * Wizard page model for instance tracking. The constructor sets the title and help topic, and
 * InstanceTracking is a plain settable property with no checks or notification.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineInstanceTrackingViewModel : WizardPageViewModel
    {

		public DefineInstanceTrackingViewModel()
		{
			this.PageTitle = "Decide on instance tracking";
			this.HelpTopic = "GaltaVan.NetMemProfiler.InstanceTrackingSettings";
        }

        public InstanceTracking InstanceTracking { get; set; }
    }
}
