using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	/// <summary>
	/// Wizard page that switches the collection of allocation call stacks on or off.
	/// </summary>
	public class DecideOnCallStacksViewModel : WizardPageViewModel
	{
		public DecideOnCallStacksViewModel()
		{
			this.PageTitle = "Decide on allocation call stacks";
		}

		/// <summary>
		/// Virtual so the POCO proxy raises change notifications.
		/// </summary>
		public virtual Boolean EnableCallStacks { get; set; }
	}
}
