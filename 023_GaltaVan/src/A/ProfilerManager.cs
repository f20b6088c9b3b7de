/*
 * Holds the profiling start info for a Visual Studio project and the out-of-proc window command
 * layer. VsProjectProfileProcessStartInfo adds a project reference to the base start info. It
 * names the profile after the project and copies itself through Assign. OutOfProcWindowBase keeps
 * a table of commands keyed by CommandID, executes them, and answers whether each one can run.
 * CallUpdateCommands drains a set of pending command IDs, turns each known one into a
 * RemoteCommandData and sends the batch to the host service for this window's id.
 * CommandsUpdatedEventArgs carries such a batch.
 */
using System;
using System.Windows;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Threading;

namespace A
{
    /// <summary>
    /// Start info whose extra state is the project reference and the read-only canDeploy flag.
    /// </summary>
    internal class VsProjectProfileProcessStartInfo : ProfileProcessStartInfo
    {
        private VsProject? project;
        private readonly bool canDeploy;

        /// <summary>
        /// Copy constructor used by Clone. canDeploy is read-only, and Assign cannot set it, so it
        /// is copied here first. Assign then copies the base state and the project.
        /// </summary>
        private VsProjectProfileProcessStartInfo(VsProjectProfileProcessStartInfo info)
        {
            this.canDeploy = info.canDeploy;
            this.Assign(info);
        }

        /// <summary>
        /// Project is assigned before UpdateProfilingName runs. GetProfilingName below derives the
        /// name from Project.
        /// </summary>
        internal VsProjectProfileProcessStartInfo(VsProject? project, bool isDotNetCore, bool canDeploy)
            : base(ProfilingType.VisualStudioProject, "Project")
        {
            this.Project = project;
            this.IsDotNetCore = isDotNetCore;
            this.canDeploy = canDeploy;
            this.UpdateProfilingName(null);
        }

        internal VsProject? Project
        {
            get { return this.project; }
            private set { this.project = value; }
        }

        public bool CanDeploy
        {
            get { return this.canDeploy; }
        }

        /// <summary>
        /// suggestedName is ignored. The result is the project's name, or "Visual Studio Project"
        /// when there is no project or its name is null or empty.
        /// </summary>
        protected override string GetProfilingName(string suggestedName)
        {
            string? name = this.Project?.ProjectName;
            if (string.IsNullOrEmpty(name))
                return "Visual Studio Project";

            return name;
        }

        public override ProfileProcessStartInfo Clone()
        {
            return new VsProjectProfileProcessStartInfo(this);
        }

        /// <summary>
        /// Any other type throws, and so does null, because a null reference fails the type
        /// pattern. The result is true when the base reported a change or the project reference
        /// differs. canDeploy is never copied here.
        /// </summary>
        public override bool Assign(ProfileProcessStartInfo? other)
        {
            if (!(other is VsProjectProfileProcessStartInfo projectInfo))
            {
                throw new InvalidOperationException("Can only assign a VsProjectProfileProcessStartInfo to VsProjectProfileProcessStartInfo.");
            }

            // The base copy runs first. Its change flag becomes the starting result, and the
            // project check below can only set it, never clear it.
            bool isChanged = base.Assign(other);

            // Not IXmlStringValue, so simple reference comparison is probably best.
            if (!object.ReferenceEquals(this.Project, projectInfo.Project))
            {
                this.Project = projectInfo.Project;
                isChanged = true;
            }

            return isChanged;
        }
    }

    /// <summary>
    /// OutOfProc wrapper for a VS window.
    /// </summary>
    internal class OutOfProcWindowBase : GaltaVan.NetMemProfiler.Commands.ICommandHandler
    {
        readonly FrameworkElement? root;
        /// <summary>
        /// Dictionary.Add is used to fill this map, so registering the same CommandID twice throws
        /// an ArgumentException.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<System.ComponentModel.Design.CommandID, GaltaVan.Mvvm.NewCommandData> commands = new System.Collections.Generic.Dictionary<System.ComponentModel.Design.CommandID, GaltaVan.Mvvm.NewCommandData>();
        private readonly IOutOfProcWindowHostService service;
        private readonly OutOfProcWindowId windowId;
        private readonly IInputElement? commandHandlingElement;
        private readonly Guid cmdGroup;
        private bool commandUpdatePending;
        /// <summary>
        /// Also serves as the lock object. CallUpdateCommands swaps its contents out under that
        /// lock.
        /// </summary>
        private System.Collections.Generic.HashSet<System.ComponentModel.Design.CommandID> pendingUpdatedCommands = new System.Collections.Generic.HashSet<System.ComponentModel.Design.CommandID>();
        private ISyncContextEx? commandSyncContext;
        private readonly Action callUpdateCommandsAction;
        private Func<bool>? canExecuteCustomAction;
        /// <summary>
        /// Caches the result of canExecuteCustomAction the first time ExecCommand runs. It is
        /// assigned only while still null, so the custom check runs at most once for each instance.
        /// </summary>
        private bool? canExecuteCustomActionResult;
        internal OutOfProcWindowBase(Guid cmdGroup, FrameworkElement? root, IInputElement? cmdHandlingElement, OutOfProcWindowId windowId, IOutOfProcWindowHostService service,
            Func<bool>? canExecuteCustomAction)
        {
            this.canExecuteCustomAction = canExecuteCustomAction;
            this.cmdGroup = cmdGroup;
            this.root = root;
            // When no separate element is given, root receives routed commands. Both may be null,
            // and then routed commands go through the plain ICommand path.
            this.commandHandlingElement = cmdHandlingElement ?? root;
            this.service = service;
            this.windowId = windowId;
            // Captures the sync context of the thread that builds the window.
            this.commandSyncContext = GaltaVan.Threading.SyncContextEx.Current;
            // The delegate is created once here, so the same instance can be reused each time an
            // update pass is scheduled.
            this.callUpdateCommandsAction = CallUpdateCommands;
        }
        
        /// <summary>
        /// IndexerName gives the indexer the metadata name CmdData. An unknown ID returns null
        /// instead of throwing.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("CmdData")]
        internal GaltaVan.Mvvm.NewCommandData? this[System.ComponentModel.Design.CommandID commandId]
        {
            get
            {
                this.commands.TryGetValue(commandId, out var data);
                return data;
            }
        }

        public bool HasCommand(System.ComponentModel.Design.CommandID commandId)
        {
            return this.commands.ContainsKey(commandId);
        }

        /// <summary>
        /// The int overloads combine the id with cmdGroup into a CommandID. The ICommand overloads
        /// wrap the command in NewCommandData with a null second argument. All of them end in the
        /// CommandID and NewCommandData overload.
        /// </summary>
        internal void AddCommand(int id, System.Windows.Input.ICommand command)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(command, nameof(command));
            AddCommand(new System.ComponentModel.Design.CommandID(this.cmdGroup, id),
                new GaltaVan.Mvvm.NewCommandData(command, null));
        }

        internal void AddCommand(int id, GaltaVan.Mvvm.NewCommandData commandData)
        {
            AddCommand(new System.ComponentModel.Design.CommandID(this.cmdGroup, id), commandData);
        }

        internal void AddCommand(System.ComponentModel.Design.CommandID cmdId, System.Windows.Input.ICommand command)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(command, nameof(command));
            AddCommand(cmdId, new GaltaVan.Mvvm.NewCommandData(command, null));
        }

        internal void AddCommand(System.ComponentModel.Design.CommandID cmdId, GaltaVan.Mvvm.NewCommandData commandData)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(cmdId, nameof(cmdId));
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(commandData, nameof(commandData));
            this.commands.Add(cmdId, commandData);

            // Both local handlers capture cmdId, so a property change or a CanExecuteChanged on
            // this command is routed to UpdateCommand for this ID only.
            void SetterOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                UpdateCommand(cmdId);
            }
            
            void ExecCanExecuteChanged(object? sender, System.EventArgs e)
            {
                UpdateCommand(cmdId);
            }
            
            commandData.PropertyChanged += SetterOnPropertyChanged;
            // NewCommandData may hold no command, so CanExecuteChanged is subscribed only when one
            // is present.
            if (commandData.Command != null)
                commandData.Command.CanExecuteChanged += ExecCanExecuteChanged;
            
            UpdateCommand(cmdId);
        }

        internal bool IsCommandDeclared(System.ComponentModel.Design.CommandID cmdID)
        {
            return this.commands.ContainsKey(cmdID);
        }

        /// <summary>
        /// Returns false for an unknown ID or when the cached custom check is false. Otherwise it
        /// runs the command and returns true. A routed command runs against the focused element, an
        /// IAsyncCommand is awaited, and any other command gets a plain Execute.
        /// </summary>
        internal async System.Threading.Tasks.Task<bool> ExecCommand(System.ComponentModel.Design.CommandID cmdID)
        {
            var cmdData = this[cmdID];
            if (cmdData != null)
            {
                if (canExecuteCustomActionResult == null)
                {
                    if (this.canExecuteCustomAction != null)
                        canExecuteCustomActionResult = this.canExecuteCustomAction();
                    else
                        canExecuteCustomActionResult = true;
                }

                if (!canExecuteCustomActionResult.Value)
                    return false;

                if (this.commandHandlingElement != null && cmdData.Command is System.Windows.Input.RoutedCommand routedCommand)
                {
                    IInputElement element;
                    // When root is set, the element that has logical focus within it receives the
                    // routed command. Without root, the command-handling element receives it
                    // directly.
                    if (this.root != null)
                        element = System.Windows.Input.FocusManager.GetFocusedElement(this.root) ?? this.commandHandlingElement;
                    else
                        element = this.commandHandlingElement;

                    routedCommand.Execute(cmdData.CommandParameter, element);
                }
                else if (cmdData.Command is DevExpress.Mvvm.IAsyncCommand asyncCommand)
                {
                    await asyncCommand.ExecuteAsync(cmdData.CommandParameter);
                }
                else
                {
                    cmdData.Command.Execute(cmdData.CommandParameter);
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// These explicit interface members forward to HasCommand, ExecCommand and QueryCommand.
        /// </summary>
        bool GaltaVan.NetMemProfiler.Commands.ICommandHandler.IsSupported(System.ComponentModel.Design.CommandID commandID)
        {
            return this.HasCommand(commandID);
        }

        System.Threading.Tasks.Task GaltaVan.NetMemProfiler.Commands.ICommandHandler.PostCommand(System.ComponentModel.Design.CommandID commandID)
        {
            return this.ExecCommand(commandID);
        }

        bool? GaltaVan.NetMemProfiler.Commands.ICommandHandler.QueryCommandStatus(System.ComponentModel.Design.CommandID commandID, out GaltaVan.Mvvm.NewCommandData commandData)
        {
            return this.QueryCommand(commandID, out commandData);
        }

        internal bool? QueryCommand(System.ComponentModel.Design.CommandID cmdID)
        {
            return QueryCommand(cmdID, out var _);
        }

        /// <summary>
        /// Returns null when the ID is unknown, and otherwise the command's CanExecute result,
        /// using the same focused-element choice as ExecCommand for routed commands.
        /// canExecuteCustomAction is not consulted here; it only gates ExecCommand.
        /// </summary>
        internal bool? QueryCommand(System.ComponentModel.Design.CommandID cmdId, out GaltaVan.Mvvm.NewCommandData? commandData)
        {
            commandData = this[cmdId];
            if (commandData != null)
            {
                if (this.commandHandlingElement != null && commandData.Command is System.Windows.Input.RoutedCommand routedCommand)
                {
                    IInputElement element;
                    if (this.root != null)
                        element = System.Windows.Input.FocusManager.GetFocusedElement(this.root) ?? this.commandHandlingElement;
                    else
                        element = this.commandHandlingElement;

                    return routedCommand.CanExecute(commandData.CommandParameter, element);
                }
                else
                {
                    return commandData.Command.CanExecute(commandData.CommandParameter);
                }
            }

            return null;
        }
        
        private void UpdateCommand(System.ComponentModel.Design.CommandID cmdID)
        {
        }

        /// <summary>
        /// The pending set is copied and cleared, and the pending flag is reset, inside the lock.
        /// IDs that arrive after that point are collected by a later pass. Each command is queried
        /// outside the lock, and IDs that QueryCommand reports as unknown (null) are skipped. For
        /// example, if A and B are pending and only B is registered, one entry goes to the service.
        /// </summary>
        private void CallUpdateCommands()
        {
            System.ComponentModel.Design.CommandID[] updatedCommands;
            lock (this.pendingUpdatedCommands)
            {
                updatedCommands = System.Linq.Enumerable.ToArray(this.pendingUpdatedCommands);
                this.pendingUpdatedCommands.Clear();
                this.commandUpdatePending = false;
            }

            var cmdDatas = new System.Collections.Generic.List<RemoteCommandData>(updatedCommands.Length);
            foreach (var updatedCommand in updatedCommands)
            {
                var commandEnabled = QueryCommand(updatedCommand, out GaltaVan.Mvvm.NewCommandData? commandData);
                if (commandEnabled != null)
                {
                    // commandData cannot be null here, because QueryCommand returns a non-null
                    // result only after finding the entry.
                    RemoteCommandData updateData = new RemoteCommandData
                    {
                        IsEnabled = commandEnabled.GetValueOrDefault(),
                        Text = commandData!.Text,
                        IsVisible = commandData.Visible
                    };

                    // IsChecked is set only for check commands. Other entries leave it at its
                    // default.
                    if (commandData is GaltaVan.Mvvm.CheckCommandData checkCmdData)
                        updateData.IsChecked = checkCmdData.IsChecked;

                    cmdDatas.Add(updateData);
                }
            }

            this.service.UpdateCommands(this.windowId, cmdDatas.ToArray());
        }
    }

#nullable disable

    /// <summary>
    /// Carries one batch of RemoteCommandData. The array may be null.
    /// </summary>
    internal class CommandsUpdatedEventArgs : System.EventArgs
    {
        readonly RemoteCommandData[] updatedCommands;

        internal CommandsUpdatedEventArgs(RemoteCommandData[] ?updatedCommands)
        {
            this.updatedCommands = updatedCommands;
        }

        internal RemoteCommandData[]? UpdatedCommands
        {
            get { return this.updatedCommands; }
        }
    }
}
