using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
#if !SILVERLIGHT
using GaltaVan.Diagnostics;
#endif
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    [DataContract(IsReference=true)]
	public class SelectAspProfilingViewModel : ProcessSelectionViewModel
	{
		private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-" + typeof(SelectAspProfilingViewModel).FullName);

		protected SelectAspProfilingViewModel(RemoteAgentSelectionViewModel remoteAgentSelector)
			: base(remoteAgentSelector)
		{
			this.Asp = AspViewModel.Create(this.RemoteAgentSelector);
			this.Asp.PropertyChanged += this.Asp_PropertyChanged;
			ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo();

			startInfo.ProfilingType = ProfilerHistories.LastProfiledAspType;

			startInfo.WebDevVersion = ProfilerHistories.LastProfiledWebDevVersion;

			startInfo.Site = ProfilerHistories.LastProfiledIISExpressSite;
			startInfo.RunAs64Bit = ProfilerHistories.LastIISExpressRunAs64Bit;

			if (startInfo.ProfilingType == ProfilingType.WebDevServer)
			{
				var webDevHistory = ProfilerHistories.WebDevFoldersHistory.GetStrings(false);

				if (webDevHistory.Length > 0)
				{
					startInfo.ProgramPath = webDevHistory[0];
					startInfo.VirtualPath = ProfilerHistories.LastVirtualPath;
				}
			}

			startInfo.IISExpressConfig = ProfilerHistories.IisExpressConfigHistory.GetStrings(true).FirstOrDefault() ?? "";

			this.Asp.RetrieveFromStartInfo(startInfo);
		}

		private void Asp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!this.Asp.IsUpdatingUI)
			{
				this.RaisePropertyChanged("Asp");
			}
		}

		internal static SelectAspProfilingViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
		{
			return ViewModelSource.Factory(
				(RemoteAgentSelectionViewModel rmp) => new SelectAspProfilingViewModel(rmp))(remoteAgentSelector);
		}

		public override ProfileProcessStartInfo CreateStartInfo()
		{
			ProfileProcessStartInfo startInfo = this.Asp.CreateStartInfo(false);
			startInfo.IsDotNetCore = this.ProfileAsNetCore;
			return startInfo;
		}

		public ProfilingType ProfilingType
		{
			get
			{
				return this.Asp.ProfilingType;
			}
		}

		public AspViewModel Asp { get; private set; }

        [DataMember]
        public virtual bool ProfileAsNetCore { get; set; } = false;

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
		{
			base.ValidateCore(validator, changedProperty);

			if (validator.IsCommitting)
			{
				if (!this.Asp.Validate(true))
				{
					validator.AddError("Asp", "ASP settings error");
				}
			}
		}

		private bool CheckAdministrator(string vistaMsg, string otherMsg)
		{
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

			if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
			{
				string message;

				if (GaltaVan.VistaHelper.VistaTools.IsVista())
				{
					message = vistaMsg;
				}
				else
				{
					message = otherMsg;
				}

				this.MessageBoxService?.Show(message, ".NET Memory Profiler");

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

		public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
		{
			if (startInfo.ProfilingType == ProfilingType.IIS ||
				startInfo.ProfilingType == ProfilingType.IISExpress ||
				startInfo.ProfilingType == ProfilingType.WebDevServer)
			{
				this.Asp.RetrieveFromStartInfo(startInfo);

                this.ProfileAsNetCore = startInfo.IsDotNetCore;
			}
		}
	}
}
