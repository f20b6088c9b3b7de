using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;


namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A behavior that handles the specified route command and invokes the specified
    /// ICommand instance with the command parameter.
    /// </summary>
    public class CommandToCommand : TriggerBase<UIElement>
    {
        /// <summary>
        /// Keeps the single binding this behavior added, so it can be removed again when a property
        /// changes or the behavior detaches.
        /// </summary>
        private CommandBinding cmdBinding;

        ///<summary>
        /// Initializes a new <see cref="CommandToCommand"/> instance.
        ///</summary>
        public CommandToCommand()
        {
        }

        /// <summary>
        /// Identifies the CommandToCommand.Command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
            typeof(ICommand), typeof(CommandToCommand),
            new PropertyMetadata(CommandPropertyChanged));

        /// <summary>
        /// Identifies the CommandToCommand.RoutedCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty RoutedCommandProperty = DependencyProperty.Register("RoutedCommand",
            typeof(RoutedCommand), typeof(CommandToCommand),
            new PropertyMetadata(CommandPropertyChanged));

        /// <summary>
        /// Identifies the CommandToCommand.CommandParameter dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter",
            typeof(object), typeof(CommandToCommand));

        /// <summary>
        /// Gets or sets the command that will be executed when the command represented by <see cref="RoutedCommand"/> is invoked.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command the triggers the <see cref="Command"/>.
        /// </summary>
        public RoutedCommand RoutedCommand
        {
            get { return (RoutedCommand)this.GetValue(RoutedCommandProperty); }
            set { this.SetValue(RoutedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter to be passed to the <see cref="Command"/>.
        /// </summary>
        public object CommandParameter
        {
            get { return this.GetValue(CommandParameterProperty); }
            set { this.SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Binding is deferred to attach time, because the property callbacks run while
            // AssociatedObject may still be null and so add nothing then.
            this.AddCommandBinding();
        }

        private static void CommandPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            CommandToCommand behavior = (CommandToCommand)d;
            // Both properties share this callback, and removing before adding keeps at most one
            // binding on the element.
            behavior.RemoveCommandBinding();
            behavior.AddCommandBinding();
        }

        private void AddCommandBinding()
        {
            var uiElement = this.AssociatedObject;

            if (uiElement != null && this.RoutedCommand != null && this.Command != null)
            {
                this.cmdBinding = new CommandBinding(this.RoutedCommand,
                                                     (s, e) => {
                                                                   // Command is re-read at execution time, because it
                                                                   // may have been cleared after the binding was
                                                                   // created.
                                                                   if (this.Command != null)
                                                                       this.Command.Execute(this.CommandParameter ?? e.Parameter);
                                                               },
                                                     (s, e) => {
                                                                   if (this.Command != null)
                                                                   {
                                                                       // A non-null CommandParameter overrides the routed
                                                                       // parameter; null falls back to the parameter the
                                                                       // routed command supplied.
                                                                       object parameter = this.CommandParameter;
                                                                       if (parameter == null)
                                                                           parameter = e.Parameter;
                                                                       bool canExecute = this.Command.CanExecute(parameter);
                                                                       e.CanExecute = canExecute;
                                                                       // When the command is disabled, routing continues,
                                                                       // so an outer binding for the same routed command
                                                                       // can still enable it.
                                                                       e.ContinueRouting = !canExecute;
                                                                   }
                                                               });

                uiElement.CommandBindings.Add(this.cmdBinding);
            }
        }

        private void RemoveCommandBinding()
        {
            var uiElement = this.AssociatedObject;

            // The binding is removed only from the current AssociatedObject.
            if (uiElement != null && this.cmdBinding != null)
            {
                uiElement.CommandBindings.Remove(this.cmdBinding);
                this.cmdBinding = null;
            }
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but
        /// before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            this.RemoveCommandBinding();
            base.OnDetaching();
        }
    }

}
