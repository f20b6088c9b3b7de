/*
 * Wizard page model for real-time data collection. EnableRealTime holds the choice, and
 * DisableRealTime exposes its inverse for binding.
 */
using System;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote;
using GaltaVan.Collections;
using System.ServiceModel;
	

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
	public class DefineRealTimeViewModel : WizardPageViewModel
    {

		public DefineRealTimeViewModel()
		{
			this.PageTitle = "Decide on real-time data collection";
			this.HelpTopic = "GaltaVan.NetMemProfiler.RealTimePage";
        }

		public virtual Boolean EnableRealTime { get; set; }

        public Boolean DisableRealTime
        {
			get { return !this.EnableRealTime; }
			set { this.EnableRealTime = !value; }
        }

        /// <summary>
        /// DevExpress POCO calls this by naming convention after EnableRealTime changes, so
        /// bindings to DisableRealTime refresh too.
        /// </summary>
        protected void OnEnableRealTimeChanged()
        {
            this.RaisePropertyChanged(nameof(DisableRealTime));
		}
    }
}
