/*
 * Wizard page model for instance data collection. The constructor sets the title and help topic,
 * and the virtual Rules property holds the data collection rule collection the page edits, with no
 * default assigned here.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Remote;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using System.ServiceModel;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineInstanceDataCollectionViewModel : WizardPageViewModel
    {

		public DefineInstanceDataCollectionViewModel()
		{
			this.PageTitle = "Decide on instance data collection";
			this.HelpTopic = "GaltaVan.NetMemProfiler.InstanceDateCollectionForm";
        }

		public virtual DataCollectionRuleCollection Rules { get; set; }

	}

}
