/*
 * Runs a dialog that lists remote profiling agents and lets the user pick one. `Create` sets
 * `ConnectionManager` after construction, and `OnOpen` needs it, so a new `RemoteAgentDiscoverer`
 * is built over that manager. `OnOpen` also subscribes to `AgentsChanged`, starts the discoverer
 * and takes a first snapshot of its agents. Each later change event replaces `FoundAgents` with a
 * fresh read-only copy. `AgentActivated` closes the dialog with a true result only when an agent
 * is selected. `OnClosed` unsubscribes, stops and drops the discoverer.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.IO;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan;
using GaltaVan.IO;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Client;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Core.Serialization;
#endregion // Using Directives

namespace GaltaVan.NetMemProfiler.ViewModels
{
    [POCOViewModel]
    public class FindConnectionViewModel : ObservableBase, IDialogViewModel
    {
        private RemoteAgentDiscoverer agentDiscoverer;

        private List<RemoteProfilingConnectionDiscoverer> activeDiscoverers = new List<RemoteProfilingConnectionDiscoverer>();

        protected FindConnectionViewModel()
        {
        }

        /// <summary>
        /// The protected constructor forces creation through here; `ViewModelSource` returns a
        /// generated subclass whose virtual properties raise change notifications.
        /// </summary>
        public static FindConnectionViewModel Create(RemoteProfilingManager connectionManager)
        {
            var viewModel = ViewModelSource.Create<FindConnectionViewModel>();
            viewModel.ConnectionManager = connectionManager;

            return viewModel;
        }

        public RemoteProfilingManager ConnectionManager { get; private set; }

        public virtual ReadOnlyCollection<RemoteAgentConnectionInfo> FoundAgents { get; protected set; }

        public virtual RemoteAgentConnectionInfo SelectedAgent { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        public void AgentActivated()
        {
            // Activating with nothing selected leaves `DialogResult` null, so the dialog stays
            // open.
            if (this.SelectedAgent != null)
            {
                this.DialogResult = true;
            }
        }

        public bool CanClose()
        {
            return true;
        }

        public void OnOpen()
        {
            var types = this.ConnectionManager.ConnectionTypes;

            this.agentDiscoverer = new RemoteAgentDiscoverer(this.ConnectionManager);
            this.agentDiscoverer.AgentsChanged += agentDiscoverer_AgentsChanged;
            this.agentDiscoverer.Start();

            // Takes an initial snapshot so `FoundAgents` is filled without waiting for the first
            // `AgentsChanged` event; until then it would be null.
            this.UpdateAgents();
        }

        public void OnClosed()
        {
            // The null check makes a second `OnClosed`, or one without a prior `OnOpen`, do
            // nothing.
            if (this.agentDiscoverer != null)
            {
                // The handler is removed before stopping, so events raised from here on no longer
                // reach `UpdateAgents`.
                this.agentDiscoverer.AgentsChanged -= agentDiscoverer_AgentsChanged;
                this.agentDiscoverer.Stop();
                this.agentDiscoverer = null;
            }
        }

        private void UpdateAgents()
        {
            // Skips the update when no discoverer exists, such as before `OnOpen` or after
            // `OnClosed`.
            if (this.agentDiscoverer != null)
            {
                // A new collection is assigned each time rather than mutating the old one, so the
                // virtual setter raises a change notification that the view can see.
                this.FoundAgents = new ReadOnlyCollection<RemoteAgentConnectionInfo>(this.agentDiscoverer.GetAgents());
            }
        }

        private void agentDiscoverer_AgentsChanged(object sender, EventArgs e)
        {
            this.UpdateAgents();
        }
    }
}
