/*
 * Maps Visual Studio command identifiers to WPF commands and their parameters, so the host can ask
 * whether a command is enabled and can run it. Registrations are stored in a dictionary keyed by
 * CommandID. The int overloads pair the id with the group GUID given to the constructor.
 * UpdateCommand and ExecuteCommand find entries through the indexer. A RoutedCommand is routed
 * from the element focused inside the container, or from the default input element. Any other
 * command is called directly through ICommand.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using GaltaVan.Diagnostics;
using System.Windows.Input;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    internal class AssociatedCommands
    {
        private Guid defaultGroupId;
        private readonly FrameworkElement containerElement;
        private IInputElement defaultInputElement;

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each CommandID can be associated only once.
        /// </summary>
        private readonly Dictionary<CommandID, NewCommandData> associatedCommands =
            new Dictionary<CommandID, NewCommandData>();

        internal AssociatedCommands(Guid defaultGroupId, FrameworkElement containerElement,
            IInputElement defaultInputElement)
        {
            this.defaultGroupId = defaultGroupId;
            this.containerElement = containerElement;
            // Falls back to the container, so this is null only when both arguments are null.
            this.defaultInputElement = defaultInputElement ?? containerElement;
        }

        internal void AssociateCommand(int cmdId, ICommand command)
        {
            AssociateCommand(new CommandID(defaultGroupId, cmdId), new NewCommandData(command, null));
        }

        internal void AssociateCommand(int cmdId, NewCommandData commandData)
        {
            AssociateCommand(new CommandID(defaultGroupId, cmdId), commandData);
        }

        internal void AssociateCommand(CommandID cmdId, ICommand command)
        {
            AssociateCommand(cmdId, new NewCommandData(command, null));
        }

        internal void AssociateCommand(CommandID cmdId, NewCommandData commandData)
        {
            ArgumentChecker.NotNull(cmdId, "cmdId");
            ArgumentChecker.NotNull(commandData, "commandData");

            associatedCommands.Add(cmdId, commandData);
        }

        /// <summary>
        /// Returns null when no command is registered under the id, and otherwise the command's
        /// CanExecute result. The out parameter receives the entry found, or null.
        /// </summary>
        internal bool? UpdateCommand(CommandID cmdId, out NewCommandData commandData)
        {
            commandData = this[cmdId];

            if (commandData == null)
                return null;
            else
            {
                RoutedCommand rcc = commandData.Command as RoutedCommand;
                // Routing is used only when there is an element to start from. Otherwise the
                // command's plain ICommand method is called, even for a RoutedCommand.
                if (defaultInputElement != null && rcc != null)
                {
                    IInputElement ie;
                    // GetFocusedElement gives the logically focused element in the container's
                    // focus scope, or null if there is none. The fallback then targets the default
                    // element.
                    if (containerElement != null)
                        ie = FocusManager.GetFocusedElement(containerElement) ??
                                defaultInputElement;
                    else
                        ie = defaultInputElement;

                    return rcc.CanExecute(commandData.CommandParameter, ie);
                }
                else
                {
                    return commandData.Command.CanExecute(commandData.CommandParameter);
                }
            }
        }

        internal bool Contains(CommandID cmdId)
        {
            return associatedCommands.ContainsKey(cmdId);
        }

        internal bool? UpdateCommand(CommandID cmdId)
        {
            NewCommandData commandData;
            return UpdateCommand(cmdId, out commandData);
        }

        /// <summary>
        /// Returns false only for an unregistered id. Otherwise it returns true after calling
        /// Execute, without checking CanExecute first.
        /// </summary>
        internal bool ExecuteCommand(CommandID cmdId)
        {
            NewCommandData commandData = this[cmdId];

            if (commandData == null)
                return false;
            else
            {
                RoutedCommand rcc = commandData.Command as RoutedCommand;
                if (defaultInputElement != null && rcc != null)
                {
                    IInputElement ie;
                    if (containerElement != null)
                        ie = FocusManager.GetFocusedElement(containerElement) ??
                                defaultInputElement;
                    else
                        ie = defaultInputElement;

                    rcc.Execute(commandData.CommandParameter, ie);
                }
                else
                {
                    commandData.Command.Execute(commandData.CommandParameter);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown id, because TryGetValue leaves the out
        /// value at its default.
        /// </summary>
        internal NewCommandData this[CommandID cmdId]
        {
            get
            {
                NewCommandData commandData;

                associatedCommands.TryGetValue(cmdId, out commandData);

                return commandData;
            }
        }
    }
}
