using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Concurrent;
using System.Security;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The support behind the .NET concurrent GC attach dialog.
    /// </summary>
    public class ConcurrentGcAttachViewModel : ObservableBase
    {
        /// <summary>
        /// Creates a new dialog view model. 
        /// </summary>
        protected ConcurrentGcAttachViewModel()
        {
        }

        /// <summary>
        /// Factory method for creating the dialog view model. 
        /// </summary>
        public static Func<ConcurrentGcAttachViewModel> Create =
            DevExpress.Mvvm.POCO.ViewModelSource.Factory(() => new ConcurrentGcAttachViewModel());

        public string ProcessName{ get; internal set; }

        public int ProcessId { get; internal set; }

        public virtual bool? DialogResult { get; protected set; }

        /// <summary>
        /// Accepts the dialog: the caller then retries the start with an API-only attach.
        /// </summary>
        public void Ok()
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Does nothing when no help provider is set, so the command is harmless in hosts without
        /// help.
        /// </summary>
        public void ShowHelp()
        {
            if (ProfilerApplication.Current.HelpProvider != null)
            {
                ProfilerApplication.Current.HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.ApiAttach");
            }
        }
    }
}
