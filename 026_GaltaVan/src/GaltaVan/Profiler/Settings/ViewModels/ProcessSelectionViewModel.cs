/*
 * Base view model for picking which process to profile, on this machine or through a remote agent.
 * It holds a RemoteAgentSelectionViewModel: the property setter subscribes to its
 * ConnectionStateChanged event and passes it on to the overridable OnConnectionStateChanged, and
 * AgentConnection, AgentConnector and IsConnected all read through that selector. The file and
 * folder helpers check AgentConnection first. When it is set, they use the connector's
 * FileBrowserService; when it is not, they use the local open-file dialog or System.IO. A path
 * that PropertiesProvider reports as holding a property counts as existing without any lookup.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using GaltaVan.Collections;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Settings.ViewModels
{

	public abstract class ProcessSelectionViewModel : ObservableBaseWithError, IDisposable
    {
		private RemoteAgentSelectionViewModel remoteAgentSelector;

		/// <summary>
		/// Assigning through the RemoteAgentSelector property rather than the field is what hooks
		/// up the ConnectionStateChanged handler.
		/// </summary>
		protected ProcessSelectionViewModel( RemoteAgentSelectionViewModel remoteAgentSelector )
		{
            RemoteAgentSelector = remoteAgentSelector;

            // Only the Professional edition offers the All choice; other editions get the
            // singular label and just OnlyStarted and FirstManaged.
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                this.SelectProcessesLabel = "Select processes to profile:";
                this.AvailableAllowedProcesses = new[] { AllowedProcess.OnlyStarted, AllowedProcess.FirstManaged, AllowedProcess.All };
            }
            else
            {
                this.SelectProcessesLabel = "Select process to profile:";
                this.AvailableAllowedProcesses = new[] { AllowedProcess.OnlyStarted, AllowedProcess.FirstManaged };
            }
        }

        public IPropertiesProvider PropertiesProvider { get; set; }

        public virtual string StartMessageLabel { get; protected set; }

        public RemoteAgentSelectionViewModel RemoteAgentSelector
        {
            get => this.remoteAgentSelector;
            // The old selector is unsubscribed before it is replaced, so it no longer calls into
            // this view model. Assigning the same instance again does nothing, which avoids
            // attaching the handler twice. Null is allowed and leaves nothing subscribed.
            set
            {
                if( this.remoteAgentSelector != value )
                {
                    if( this.remoteAgentSelector != null )
                    {
                        this.remoteAgentSelector.ConnectionStateChanged -= RemoteAgentSelector_ConnectionStateChanged;
                    }

                    this.remoteAgentSelector = value;

                    if( this.remoteAgentSelector != null )
                    {
                        this.remoteAgentSelector.ConnectionStateChanged += RemoteAgentSelector_ConnectionStateChanged;
                    }
                }
            }
        }

		private void RemoteAgentSelector_ConnectionStateChanged( object sender, EventArgs e )
		{
            OnConnectionStateChanged();
		}

        public abstract ProfileProcessStartInfo CreateStartInfo();

        public abstract void InitFromStartInfo( ProfileProcessStartInfo startInfo );

        public bool IsProject { get; set; }

        public virtual bool SelectProcessesVisible { get; protected set; }

        public virtual string SelectProcessesLabel { get; protected set; }

        public virtual AllowedProcess AllowedProcesses { get; set; }

        public virtual AllowedProcess[] AvailableAllowedProcesses { get; protected set; }

        /// <summary>
        /// With no selector, reads return null and writes are silently dropped.
        /// </summary>
        public RemoteAgentConnectionItem AgentConnection
        {
            get => this.RemoteAgentSelector?.AgentConnection;
            set
            {
                if (this.remoteAgentSelector != null)
                {
                    this.remoteAgentSelector.AgentConnection = value;
                }
            }
        }

        public RemoteAgentConnector AgentConnector
        {
            get => this.RemoteAgentSelector?.AgentConnector;
        }

        /// <summary>
        /// Comparing the nullable result with true makes a missing selector read as not connected.
        /// </summary>
        public bool IsConnected =>
            this.RemoteAgentSelector?.IsConnected == true;

        #region Utility methods

        protected Mvvm.IDialogServices DialogService => this.GetService<Mvvm.IDialogServices>();

        protected virtual DevExpress.Mvvm.IOpenFileDialogService OpenFileDialogService { get; }

        [DevExpress.Mvvm.DataAnnotations.ServiceProperty(ServiceSearchMode.PreferLocal)]
        protected virtual DevExpress.Mvvm.IMessageBoxService MessageBoxService { get; }

        /// <summary>
        /// Returns false when no PropertiesProvider is set.
        /// </summary>
        protected bool HasAnyProperty(string value)
        {
            return PropertiesProvider?.HasAnyProperty(value) == true;
        }

        /// <summary>
        /// Returns the chosen path, or null on cancel. When a remote connection is set but there is
        /// no file browser service or dialog service, it also returns null and does not fall back
        /// to the local dialog. initialFile is applied only to the remote browser.
        /// </summary>
        protected string BrowseFile(
            DevExpress.Mvvm.IOpenFileDialogService ofdService,
            string title,
            string initialFile,
            string filter)
        {
            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;

                var dialogService = this.DialogService;
                if (fileBrowserService != null && dialogService != null)
                {
                    var fileBrowser = NetMemProfiler.ViewModels.RemoteFileBrowserViewModel.Create(fileBrowserService);
                    fileBrowser.Caption = title;
                    fileBrowser.Filter = filter;
                    fileBrowser.SelectedFilePath = initialFile;

                    // Only an explicit true result counts as accepted. False and null both fall
                    // through to return null.
                    var dialogResult = Mvvm.DialogServicesExtensions.ShowDialog(dialogService, fileBrowser);
                    if (dialogResult == true)
                    {
                        return fileBrowser.SelectedFilePath;
                    }
                }
            }
            else if (ofdService != null)
            {
                ofdService.Title = title;
                ofdService.Filter = filter;
                var scriptOk = ofdService.ShowDialog();
                if (scriptOk && ofdService.File != null)
                {
                    // Rebuilds the full path of the chosen file from its folder and its name.
                    return System.IO.Path.Combine(ofdService.File.DirectoryName, ofdService.File.Name);
                }
            }

            return null;
        }

        protected string BrowseFile(string title, string initialFile, string filter)
        {
            return BrowseFile(this.OpenFileDialogService, title, initialFile, filter);
        }

        /// <summary>
        /// Three-state result. It is true for a path with a property. It is false for an empty path
        /// or a missing local file. It is null when a remote connection is set but no file browser
        /// service can be reached, meaning existence could not be determined.
        /// </summary>
        protected async Task<bool?> FileExists(string path, CancellationToken token)
        {
            if (HasAnyProperty(path))
            {
				return true;
            }

            if (!string.IsNullOrEmpty(path))
            {
                var conn = this.AgentConnection;
                if (conn != null)
                {
                    var cnn = this.AgentConnector;
                    if (cnn != null)
                    {
                        var fileBrowserService = cnn.FileBrowserService;
                        if (fileBrowserService != null)
                        {
                            // ConfigureAwait(false) lets the rest of this method run without
                            // returning to the captured context. Nothing after the await touches
                            // the view model.
                            return await fileBrowserService.FileExistsAsync(path, token).ConfigureAwait(false);
                        }
					}

					// Null here, not false, tells callers the remote check could not be made.
					return null;
                }
                else
                {
                    return System.IO.File.Exists(path);
                }
            }

            return false;
        }

        /// <summary>
        /// The base adds the selector's pending operations. Overrides that do not call base leave
        /// those out.
        /// </summary>
        protected virtual void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            this.RemoteAgentSelector?.AppendAsyncOps(asyncOps);
		}

		/// <summary>
		/// The OpInfo that supplies the cancellation token is the same one handed to the AsyncOp.
		/// The task starts running as soon as this method is called.
		/// </summary>
		protected AsyncOp<bool?> FileExists(string path)
		{
			var info = new OpInfo();
			return new AsyncOp<bool?>(FileExists(path, info.CancellationToken), info);
		}
        /// <summary>
        /// Unlike FileExists, an unreachable remote file browser yields false here rather than
        /// null.
        /// </summary>
        protected async Task<bool> DirectoryExistsAsync(string path, CancellationToken cancellationToken)
        {
            if (HasAnyProperty(path))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(path))
            {
                var conn = this.AgentConnection;
                if (conn != null)
                {
                    var cnn = this.AgentConnector;
                    if (cnn != null)
                    {
                        var fileBrowserService = cnn.FileBrowserService;
                        if (fileBrowserService != null)
                        {
                            return await fileBrowserService.DirectoryExistsAsync(path, cancellationToken).ConfigureAwait(false);
                        }
					}

					return false;
                }
                else
                {
                    return System.IO.Directory.Exists(path);
                }
            }

            return false;
        }

		/// <summary>
		/// Every case except the remote lookup returns an already completed op. The local
		/// Directory.Exists call runs synchronously on the caller's thread.
		/// </summary>
		protected AsyncOp<bool> DirectoryExists(string path)
        {
            if (HasAnyProperty(path))
            {
				return AsyncOp<bool>.FromResult(true);
            }

            if (!string.IsNullOrEmpty(path))
            {
                var conn = this.AgentConnection;
                if (conn != null)
                {
                    var cnn = this.AgentConnector;
                    if (cnn != null)
                    {
                        var fileBrowserService = cnn.FileBrowserService;
                        if (fileBrowserService != null)
                        {
							OpInfo opInfo = new OpInfo();
							return new AsyncOp<bool>(fileBrowserService.DirectoryExistsAsync(path, opInfo.CancellationToken), opInfo);
						}
					}

					return AsyncOp<bool>.FromResult(false);
                }
                else
                {
                    return AsyncOp<bool>.FromResult(System.IO.Directory.Exists(path));
                }
            }

            return AsyncOp<bool>.FromResult(false);
		}

		#endregion

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		protected virtual void OnApplicationChanged()
		{
		}

		/// <summary>
		/// Empty hook. It is called from the selector's ConnectionStateChanged event while a
		/// selector is attached.
		/// </summary>
		protected virtual void OnConnectionStateChanged()
		{
		}

		#region IDisposable

		/// <summary>
		/// Setting the property to null after disposing also removes the ConnectionStateChanged
		/// handler through the setter.
		/// </summary>
		public virtual void Dispose()
		{
			this.RemoteAgentSelector?.Dispose();
			this.RemoteAgentSelector = null;
		}

		#endregion

		#region Validation
		/// <summary>
		/// The remote agent selector is validated only on a full pass, signalled by an empty
		/// changedProperty, not on each single-property change.
		/// </summary>
		protected override void ValidateCore( ModelValidator validator, string changedProperty )
		{
			base.ValidateCore( validator, changedProperty );

			if( string.IsNullOrEmpty( changedProperty ) )
			{
				this.RemoteAgentSelector?.Validate( validator.IsCommitting, changedProperty );
			}
		}
        #endregion
    }
}
