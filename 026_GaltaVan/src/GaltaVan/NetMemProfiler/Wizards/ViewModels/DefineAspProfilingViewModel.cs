/*
 * Backs the wizard page that defines ASP.NET profiling. The constructor seeds a nested
 * AspViewModel with the last-used ASP.NET settings from ProfilerHistories, and every property
 * change on that model is reported as a settings change of this page. CreateStartInfo then turns
 * those settings, plus the .NET Core choice kept on this page, into a ProfileProcessStartInfo.
 * Validate adds an administrator check for local IIS, and Dispose releases the nested model after
 * the base.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.VistaHelper;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using System.Security.Principal;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class DefineAspProfilingViewModel : ProcessSelectionWizardPageViewModel
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-" + typeof(DefineAspProfilingViewModel).FullName);

		/// <summary>
		/// Protected so that instances come through Create, whose DevExpress POCO subclass gives
		/// the virtual ProfileAsNetCore its change notification.
		/// </summary>
		protected DefineAspProfilingViewModel(RemoteProfilingManager remoteProfilingManager)
			: base(remoteProfilingManager, null)
		{
			this.PageTitle = "Define ASP.NET profiling";

			// The nested model shares the base page's RemoteAgentSelector, and any property change
			// it raises reaches Asp_PropertyChanged.
			this.Asp = AspViewModel.Create(this.RemoteAgentSelector);
			this.Asp.PropertyChanged += Asp_PropertyChanged;

            ProfileProcessStartInfo aspStartInfo = new ProfileProcessStartInfo()
            {
                ProfilingType = ProfilerHistories.LastProfiledAspType,
                WebDevVersion = ProfilerHistories.LastProfiledWebDevVersion,
                Site = ProfilerHistories.LastProfiledIISExpressSite,
				RunAs64Bit = ProfilerHistories.LastIISExpressRunAs64Bit
            };

			// Only IIS Express restores a folder. The first folder-history entry becomes
			// ProgramPath, along with the last virtual path. With an empty history both stay
			// unset.
			if (aspStartInfo.ProfilingType == ProfilingType.IISExpress)
			{
				string[] folders = ProfilerHistories.WebDevFoldersHistory.GetStrings(false);
				if (folders.Length > 0)
				{
					aspStartInfo.ProgramPath = folders[0];
					aspStartInfo.VirtualPath = ProfilerHistories.LastVirtualPath;
				}
			}

			// Falls back to an empty string when the config history is empty, so IISExpressConfig
			// is never null here.
			aspStartInfo.IISExpressConfig = ProfilerHistories.IisExpressConfigHistory.GetStrings(true).FirstOrDefault() ?? "";

			this.Asp.RetrieveFromStartInfo(aspStartInfo);

			ProfileAsNetCore = ProfilerHistories.LastIISProfileAsNetCore;
        }

		public static DefineAspProfilingViewModel Create(RemoteProfilingManager remoteProfilingManager)
		{
			// The factory builds the generated subclass and reaches the protected constructor
			// through the lambda.
			return ViewModelSource.Factory<RemoteProfilingManager, DefineAspProfilingViewModel>(
				 rmp => new DefineAspProfilingViewModel(rmp)).Invoke(remoteProfilingManager);
		}

		private void Asp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change to any property of the nested model, whatever its name, counts as a page
			// settings change.
			this.OnSettingsChanged(EventArgs.Empty);
		}

		public override ProfileProcessStartInfo CreateStartInfo()
		{
			// The nested model builds the start info, and the .NET Core flag is then set on the
			// result, because that choice lives on this page.
			ProfileProcessStartInfo startInfo = this.Asp.CreateStartInfo(false);
			startInfo.IsDotNetCore = ProfileAsNetCore;
			return startInfo;
        }

        public ProfilingType ProfilingType
        {
            get
            {
                return Asp.ProfilingType;
            }
        }

		public virtual Boolean ProfileAsNetCore { get; set; }

        public AspViewModel Asp { get; private set; }

		public override void ValidateCore(ModelValidator validator)
		{
			base.ValidateCore(validator);
			this.Asp.Validate(validator, null);
		}

		public override bool Validate()
		{
			if (base.Validate())
			{
                // Runs only after base validation passes, and only for local IIS when the page is
                // not a project and has no agent connection.
                if (this.Asp.UseIIS && !IsProject && this.AgentConnection == null)
                {
					string vistaMsg = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.";
					const string otherMsg = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account.";

					return this.CheckAdministrator(vistaMsg, otherMsg);
				}

				return true;
			}
			else
				return false;
		}

        /// <summary>
        /// Returns true for members of the built-in Administrators role. Otherwise it shows the
        /// Vista or the other message when a message box service exists, and returns false either
        /// way.
        /// </summary>
        private bool CheckAdministrator(string vistaMsg, string otherMsg)
        {
            WindowsPrincipal current = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            if (!current.IsInRole(WindowsBuiltInRole.Administrator))
            {
                String msg;
                if (VistaTools.IsVista())
                {
                    msg = vistaMsg;
                }
                else
                    msg = otherMsg;
                IMessageBoxService msgService = this.MessageBoxService;
                if (msgService != null)
                    msgService.Show(msg, ".NET Memory Profiler");
                return false;
            }
            return true;
        }

		protected override void OnConnectionStateChanged()
		{
			base.OnConnectionStateChanged();
            
        }

		public override void Dispose()
		{
			base.Dispose();
			this.Asp.Dispose();
		}

	}
}
