using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	/// <summary>
	/// Wizard page that chooses how AppDomains and threads are tracked.
	/// </summary>
	public class DecideOnAppDomainViewModel : WizardPageViewModel
	{
		public DecideOnAppDomainViewModel()
		{
			this.PageTitle = "Decide on AppDomain and thread tracking";
		}

		/// <summary>
		/// Virtual so the POCO proxy raises change notifications.
		/// </summary>
		public virtual AppDomainThreadTracking AppDomainThreadTracking { get; set; }
	}
}
