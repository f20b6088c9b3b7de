using System;
using System.Linq;

namespace GaltaVan.Mvvm
{
    ///<summary>
    /// Defines an executed and CanExecute handler for a <see cref="DirectCommand">DirectCommand</see>
    /// instance.
    ///</summary>
    public class DirectCommandBinding
    {
        /// <summary>
        /// Bindings match commands by reference, not by equality.
        /// </summary>
        private DirectCommand command;

        ///<summary>
        /// Initializes a new <see cref="DirectCommandBinding"/> instance.
        ///</summary>
        /// <param name="command">The <see cref="DirectCommand"/> to use in this binding.</param>
        /// <param name="executed">The method that will be executed when the
        /// <see cref="DirectCommand"/> is executed.</param>
        public DirectCommandBinding(DirectCommand command, ExecutedEventHandler executed)
        {
            this.command = command;
            this.Executed = executed;
        }

        ///<summary>
        /// Initializes a new <see cref="DirectCommandBinding"/> instance with the specified command.
        ///</summary>
        /// <param name="command">The <see cref="DirectCommand"/> to use in this binding.</param>
        /// <param name="executed">The method that will be executed when the
        /// <see cref="DirectCommand"/> is executed.</param>
        /// <param name="canExecute">The method that determines whether the <see cref="DirectCommand"/>
        /// can be executed.</param>
        public DirectCommandBinding(DirectCommand command, ExecutedEventHandler executed, CanExecuteEventHandler canExecute)
        {
            this.command = command;
            this.Executed = executed;
            this.CanExecute = canExecute;
        }

        /// <summary>
        /// Occurs when the <see cref="DirectCommand"/> is being executed.
        /// </summary>
        public event ExecutedEventHandler Executed;


        /// <summary>
        /// Occurs when the <see cref="DirectCommand"/> is being checked for execution ability.
        /// </summary>
        public event CanExecuteEventHandler CanExecute;


        /// <summary>
        /// Gets the <see cref="DirectCommand"/> associated with this binding.
        /// </summary>
        public DirectCommand Command
        {
            get { return command; }
        }

        /// <summary>
        /// Method used to launch the <see cref="Executed"/> event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventArgs">An <see cref="ExecutedEventArgs"/> instance.</param>
        internal void InvokeExecuted(object sender, ExecutedEventArgs eventArgs)
        {
            if (Executed != null)
                Executed(sender, eventArgs);
        }

        /// <summary>
        /// Method used to launch the <see cref="CanExecute"/> event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventArgs">A <see cref="CanExecuteEventArgs"/> instance.</param>
        internal void InvokeCanExecute(object sender, CanExecuteEventArgs eventArgs)
        {
            // A binding with an Executed handler but no CanExecute handler counts as executable;
            // with neither handler it stays false.
            if (CanExecute != null)
                CanExecute(sender, eventArgs);
            else if (Executed != null)
                eventArgs.CanExecute = true;
        }
    }

    ///<summary>
    /// Passed as the argument to the <see cref="DirectCommandBinding.Executed"/> method.
    ///</summary>
    public class ExecutedEventArgs : EventArgs
    {
        private DirectCommand command;
        private object parameter;

        internal ExecutedEventArgs(DirectCommand command, object parameter)
        {
            this.command = command;
            this.parameter = parameter;
        }

        ///<summary>
        /// The command being executed.
        ///</summary>
        public DirectCommand Command
        {
            get { return command; }
        }

        /// <summary>
        /// The parameter associated with the current execution.
        /// </summary>
        public object Parameter
        {
            get { return parameter; }
        }


        /// <summary>
        /// You can set this property true in your event handler and
        /// prevent other handlers from executing...
        /// </summary>
        public bool Handled { get; set; }
    }

    ///<summary>
    /// Passed as an argument to the <see cref="DirectCommandBinding.CanExecute"/> method.
    ///</summary>
    public sealed class CanExecuteEventArgs : EventArgs
    {
        private DirectCommand command;
        private object parameter;

        internal CanExecuteEventArgs(DirectCommand command, object parameter)
        {
            this.command = command;
            this.parameter = parameter;
        }

        /// <summary>
        /// Gets the command being checked for execution ability.
        /// </summary>
        public DirectCommand Command
        {
            get { return command; }
        }

        /// <summary>
        /// The parameter associated with the current execution.
        /// </summary>
        public object Parameter
        {
            get { return parameter; }
        }

        /// <summary>
        /// Hander must set this to <c>true</c> if the command can be executed.
        /// </summary>
        public bool CanExecute { get; set; }

        /// <summary>
        /// You can set this property true in your event handler and
        /// prevent other handlers from executing...
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Collection of <see cref="DirectCommandBinding"/> instances for
    /// <see cref="DirectCommandManager.CommandBindings"/>.
    /// </summary>
    public class DirectCommandBindingCollection : System.Collections.ObjectModel.Collection<DirectCommandBinding>
    {
    }

    /// <summary>
    /// Lets you track and manage your <see cref="DirectCommand">DirectCommands</see>.
    /// </summary>
    public static class DirectCommandManager
    {
        /// <summary>
        /// This is a single process-wide list. Bindings stay in it until they are removed, and they
        /// keep their handlers' targets alive.
        /// </summary>
        private static DirectCommandBindingCollection commandBindings = new DirectCommandBindingCollection();

        /// <summary>
        /// Gets the collection that is used to map event handlers to <see cref="DirectCommand">DirectCommands</see>.
        /// </summary>
        public static DirectCommandBindingCollection CommandBindings
        {
            get { return commandBindings; }
        }

        internal static bool CanExecute(DirectCommand command, object parameter)
        {
            CanExecuteEventArgs eventArgs = null;

            // A command is executable if any matching binding reports true. Handled stops the
            // scan, but it cannot undo an earlier true.
            bool result = false;
            for (int c = 0; c < commandBindings.Count; c++)
            {
                var binding = commandBindings[c];
                // Commands are compared by reference, so an override of equality on DirectCommand
                // has no effect here.
                if ((object)binding.Command == (object)command)
                {
                    // One argument object is shared across all bindings. CanExecute is reset
                    // before each one, but Handled is not, so it carries over once any binding
                    // sets it.
                    if (eventArgs == null)
                        eventArgs = new CanExecuteEventArgs(command, parameter);
                    eventArgs.CanExecute = false;
                    binding.InvokeCanExecute(null, eventArgs);
                    if (eventArgs.CanExecute)
                        result = true;
                    if (eventArgs.Handled)
                        break;
                }
            }
            return result;
        }

        internal static void Executed(DirectCommand command, object parameter)
        {
            ExecutedEventArgs eventArgs = null;
            CanExecuteEventArgs canExecuteArgs = null;

            // The count is read on every pass, so handlers that add or remove bindings change
            // which ones run.
            for (int c = 0; c < commandBindings.Count; c++)
            {
                var binding = commandBindings[c];
                if ((object)binding.Command == (object)command)
                {
                    if (eventArgs == null)
                    {
                        eventArgs = new ExecutedEventArgs(command, parameter);
                        canExecuteArgs = new CanExecuteEventArgs(command, parameter);
                    }
                    // Each binding gets its own can-execute check, with both flags reset, before
                    // its Executed handler runs. Disabled bindings are skipped instead of aborting
                    // the loop.
                    canExecuteArgs.CanExecute = false;
                    canExecuteArgs.Handled = false;
                    binding.InvokeCanExecute(null, canExecuteArgs);
                    if (canExecuteArgs.CanExecute)
                    {
                        binding.InvokeExecuted(null, eventArgs);
                        // Only the execute arguments' Handled flag stops later bindings; the
                        // can-execute Handled flag is ignored here.
                        if (eventArgs.Handled)
                            break;
                    }
                }
            }
        }
    }
}
