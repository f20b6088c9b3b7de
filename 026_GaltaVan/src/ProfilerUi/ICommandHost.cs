/*
 * Contract for a host that exposes command bindings with a change event, an owner window and
 * command execution.
 */
using System;
using System.Windows.Forms;

using GaltaVan.UI;

using j;

namespace ProfilerUi
{
    public interface ICommandHost
    {
        event EventHandler CommandsChanged;

        UICommandBindingCollection Commands { get; }

        void ExecuteCommand(ProfilingCommand command);

        IWin32Window OwnerWindow { get; }

        ProfilingCommands ToolTip { get; }
    }
}
