/*
 * Links one UICommand to a process handler and an optional update handler, and forwards process
 * and update requests to them; bindings are grouped in a plain collection.
 */
using System.Collections.ObjectModel;

namespace GaltaVan.UI
{
    public delegate void UpdateUICommandEventHandler(object sender, UpdateUICommandEventArgs e);
    
    public class UICommandBinding
    {
        UICommand m_command;

        /// <summary>
        /// Leaves UpdateCommand unset, so updates take the default path in InvokeUpdateCommand
        /// until a handler is added.
        /// </summary>
        public UICommandBinding(UICommand command, ProcessUICommandEventHandler processCommandHandler)
        {
            m_command = command;
            ProcessCommand = processCommandHandler;
        }

        public UICommandBinding(UICommand command, ProcessUICommandEventHandler processCommandHandler, UpdateUICommandEventHandler updateCommandHandler)
        {
            m_command = command;
            ProcessCommand = processCommandHandler;
            UpdateCommand = updateCommandHandler;
        }

        public event UpdateUICommandEventHandler UpdateCommand;
        public event ProcessUICommandEventHandler ProcessCommand;

        public UICommand Command
        {
            get { return m_command; }
        }

        internal void InvokeProcessCommand(object sender, ProcessUICommandEventArgs eventArgs)
        {
            if (ProcessCommand != null)
                ProcessCommand(sender, eventArgs);
        }

        /// <summary>
        /// With no update handler attached, a binding that has a process handler calls the
        /// updater's enable, so a command that can be processed is enabled by default; with neither
        /// handler the updater is left untouched.
        /// </summary>
        internal void InvokeUpdateCommand(object sender, UpdateUICommandEventArgs eventArgs)
        {
            if (UpdateCommand != null)
                UpdateCommand(sender, eventArgs);
            else
            {
                if (ProcessCommand != null)
                    eventArgs.CommandUpdater.enable();
            }
        }
    }

    public class UICommandBindingCollection : Collection<UICommandBinding>
    {
        public UICommandBindingCollection()
        {
        }
    }
}
