/*
 * Serves the host IDE's command calls as one shared service instance that takes concurrent calls
 * without a synchronization context. A window id selects that window's command handler from the
 * window manager, and the empty id selects the provider's default handler. ExecuteCommand queues
 * the command on the dispatcher context, returns true at once, and counts it as pending until it
 * finishes. UpdateCommand asks for a command's status without blocking; if the context cannot run
 * the query now it answers Busy and posts a single UI refresh to the host, marked by
 * updateCommandsPosted, so the host asks again later.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading;
using System.ComponentModel.Design;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Commands;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	[ServiceBehavior(UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true,
		ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single)]
	public class OutOfProcCommandService : IOutOfProcCommandService
	{
        private readonly GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider serverImpl;
        private readonly OutOfProcWindowManager windows;
        /// <summary>
        /// Incremented before a command is queued and decremented when it ends; Interlocked and
        /// Volatile are used because calls arrive on several threads at once.
        /// </summary>
        private int pendingCount;
        /// <summary>
        /// Set when a UI refresh is posted and cleared when it runs; while set, UpdateCommand
        /// answers Busy without querying.
        /// </summary>
        private bool updateCommandsPosted;

        private readonly IReentrantSyncContext syncContext;

        public OutOfProcCommandService()
            :this(GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance)
		{
            
        }

        internal OutOfProcCommandService(GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider serverImpl)
		{
            this.serverImpl = serverImpl;
            windows = serverImpl.WindowManager;
            syncContext = serverImpl.DispatcherSynchronizationContext;
        }

        /// <summary>
        /// Same path as ExecuteCommand, with the handled flag dropped.
        /// </summary>
        public void ExecuteOneWayCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId)
        {
            this.ExecuteCommand(windowId, cmdSetId, cmdId);
        }

        public bool ExecuteCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId)
		{
            ICommandHandler commandHandler;
            // An unknown window id yields a null handler through ?., so the command is reported
            // unhandled.
            if (windowId != OutOfProcWindowId.Empty)
            {
	            OutOfProcWindow windowData = windows.GetWindow(windowId);
				commandHandler = windowData?.CommandHandler;
            }
            else
            {
				commandHandler = serverImpl.DefaultCommandHandler;
            }

            CommandID commandID = new CommandID(cmdSetId, cmdId);
            if (commandHandler != null && commandHandler.IsSupported(commandID))
            {
	            // Counted before queuing, so OneWayCommandPending is true even while the command
	            // still waits in the queue.
	            BeginOneWayCommand();
	            syncContext.BeginInvokeIfRequired(() => InvokeCommandOneWay(commandHandler, commandID));

				// Always assume the command is handled. This mimics the behavior of the other dev studio languages that
				// proxy command handling requests using window frames.
				// The drawback is that updates to the command state won't be visible until a frame requests the QueryStatus
				return true;
            }

			return false;
		}

        internal bool OneWayCommandPending
        {
            get { return Volatile.Read(ref pendingCount) > 0; }
        }

        internal void BeginOneWayCommand()
        {
            Interlocked.Increment(ref pendingCount);
        }

        internal void EndOneWayCommand()
        {
            Interlocked.Decrement(ref pendingCount);
        }

		/// <summary>
		/// Exceptions from PostCommand are reported, not thrown; the finally block runs after the
		/// awaited post completes, not when the first await yields.
		/// </summary>
		async void InvokeCommandOneWay(ICommandHandler commandHandler, CommandID commandID)
		{
			try
			{
				try
				{
					await commandHandler.PostCommand(commandID);
				}
				catch (Exception ex)
                {
                    ExceptionManager.UnexpectedException(ex);
                }
			}
			finally
			{
			    EndOneWayCommand();
			}
		}

		public UpdateCommandResult UpdateCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId, out RemoteCommandData remoteCmdData)
		{
			ICommandHandler commandHandler;
			if (windowId != OutOfProcWindowId.Empty)
			{
				OutOfProcWindow windowData = windows.GetWindow(windowId);
				commandHandler = windowData?.CommandHandler;
			}
			else
			{
				commandHandler = this.serverImpl.DefaultCommandHandler;
			}
			
			// Unknown stays when there is no handler, the command is unsupported, or the handler
			// returns no status.
			UpdateCommandResult result = UpdateCommandResult.Unknown;
			remoteCmdData = null;

			if (commandHandler != null)
			{
				CommandID commandID = new CommandID(cmdSetId, cmdId);
				if (commandHandler.IsSupported(commandID))
				{
					if (!Volatile.Read(ref updateCommandsPosted))
					{
						RemoteCommandData queriedCmdData = null;
						// The lambda fills result and queriedCmdData, and its data is used only if
						// the context ran it. If not, a refresh is posted and Busy returned; for
						// example, a query during a long operation gets Busy, and the later
						// UpdateUI makes the host ask again.
						bool invokeSucceded = syncContext.TryInvokeNonBlocking(
							() =>
							{
								bool? commandStatus = commandHandler.QueryCommandStatus(new CommandID(cmdSetId, cmdId), out GaltaVan.Mvvm.NewCommandData commandData);
								if (commandStatus.HasValue)
								{
									result = commandStatus.Value ? UpdateCommandResult.Enabled : UpdateCommandResult.Disabled;
								}

								if (commandData != null)
								{
									// IsEnabled comes from result, so a null status gives false.
									queriedCmdData = new RemoteCommandData()
									{
										IsEnabled = result == UpdateCommandResult.Enabled,
										Text = commandData.Text,
										IsVisible = commandData.Visible
									};

									if (commandData is GaltaVan.Mvvm.CheckCommandData checkData)
									{
										queriedCmdData.IsChecked = checkData.IsChecked;
									}
								}
							});

						if (invokeSucceded)
						{
							remoteCmdData = queriedCmdData;
						}
						else
						{
							UpdateStatus();
							result = UpdateCommandResult.Busy;
						}
					}
					else
					{
						result = UpdateCommandResult.Busy;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Called when a query could not run because the profiler is busy: as for a busy command
		/// query, the IDE's UI is refreshed once the profiler is free.
		/// </summary>
		internal void ShowActivityIndicator()
		{
			this.UpdateStatus();
		}

		internal void UpdateStatus()
		{
			// The flag stops each busy reply from posting its own refresh.
			if (!Volatile.Read(ref this.updateCommandsPosted))
			{
				Volatile.Write(ref this.updateCommandsPosted, true);
				syncContext.BeginInvokeNonBlocking(this.UiStatusCheckMethod);
			}
		}

		private void UiStatusCheckMethod()
		{
			// The flag is cleared before UpdateUI, so queries raised by the refresh run again
			// instead of answering Busy.
			if (Volatile.Read(ref updateCommandsPosted))
			{
				Volatile.Write(ref updateCommandsPosted, false);
				var vsService = serverImpl.OutOfProcVsService;
				try
				{
					if (vsService != null)
						vsService.UpdateUI();
				}
				catch (Exception)
				{
					// Ignore if VS has shut down
				}
			}
		}
	}
}
