using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Bars;
using System.Windows.Input;
using System.Collections.Specialized;
using DevExpress.Xpf.Grid;
namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Maps UICommand to standard "find/find next/cut/copy/paste" routed commands.
    /// </summary>
    /// <remarks>UICommands need mapping between the standard commands specified in WPF or used by 
    /// simple text editors and controls, such as TextBox, and between the UICommands used by the
    /// application and presentation.
    /// The UICommandMapper provides an easy way to map these commands by wrapping them in WPF CommandBindings.
    /// The <see cref="CommandMapper"/> defines convenient attached properties to specify command mappings,
    /// e.g the CommandMapper.CommandMappingsSource.</remarks>
    public class CommandMapper
    {
        #region Private Fields
        /// <summary>
        /// This is a shared no-op command whose CanExecute is always false. It is placed on bar
        /// items to detach them from a previous command.
        /// </summary>
        private static readonly EmptyCommand Empty = new EmptyCommand();
        /// <summary>
        /// Wraps the shared no-op command so it can be used where command data is expected.
        /// </summary>
        private static readonly NewCommandData EmptyCommandData = new NewCommandData(Empty);


        /// <summary>
        /// Identifies the CommandMapper.CommandMappingsSource XAML attached property.
        /// </summary>
        /// <remarks>
        /// Can be used to specify command mappings declarative.
        /// </remarks>
        public static readonly DependencyProperty CommandMappingsSourceProperty =
            DependencyProperty.RegisterAttached("CommandMappingsSource",
            typeof(IList<CommandMapping>), typeof(CommandMapper),
            new PropertyMetadata(null,
                (s, e) =>
                {
                    // Mappings are only applied to UIElements, because CommandBindings live on
                    // UIElement; other objects ignore the value.
                    UIElement element = s as UIElement;
                    if (element != null)
                        BindingsChanged(element, e.NewValue as IList<CommandMapping>, e.OldValue as IList<CommandMapping>);
                }));

        private static readonly DependencyProperty MappedElementProperty =
            DependencyProperty.RegisterAttached("MappedElement", typeof(MappedElement),
            typeof(CommandMapper), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the CommandMapper.CommandData XAML attached property.
        /// </summary>
        /// <remarks>
        /// This property supports the setting of all options of the <see cref="NewCommandData"/> as a group, instead of
        /// using the individual attached properties for each option.
        /// </remarks>
        public static readonly DependencyProperty CommandDataProperty =
            DependencyProperty.RegisterAttached("CommandData",
            typeof(NewCommandData), typeof(CommandMapper),
            new PropertyMetadata(null,
                (s, e) =>
                {
                    // Only DevExpress bar items are wired; on other objects the value is stored
                    // but has no effect.
                    BarItem element = s as BarItem;
                    if (element != null)
                    {
                        NewCommandData data = (NewCommandData)e.NewValue;
                        if (data != null)
                        {
                            // Switching the command to Empty first means the parameter is never
                            // paired with the old command while the new data is applied. After
                            // that the parameter is set before the real command, so the first
                            // CanExecute query already sees the new data.
                            if (element.Command != data.Command)
                                element.Command = Empty;
                            element.CommandParameter = data;
                            element.Command = data.Command;
                            element.Tag = data;
                        }
                    }
                },
                (d, value) =>
                {
                    // This coercion runs before the change callback. Clearing the value resets the
                    // item to the inert Empty command and removes its parameter and Tag; the
                    // reference check skips the reset when the item is already reset.
                    if (value == null)
                    {
                        BarItem item = d as BarItem;
                        if (item != null && (object)item.Command != (object)Empty)
                        {
                            item.Command = Empty;
                            item.CommandParameter = null;
                            item.Tag = null;
                        }
                    }
                    return value;
                }));

        /// <summary>
        /// Identifies the CommandMapper.CommandDataCommand XAML attached property.
        /// </summary>
        /// <remarks>
        /// Supports setting a command data command attached property.
        /// </remarks>
        public static readonly DependencyProperty CommandDataCommandProperty =
            DependencyProperty.RegisterAttached("CommandDataCommand",
            typeof(ICommand), typeof(CommandMapper),
            new PropertyMetadata(null,
                (s, e) =>
                {
                    // The raw command is wrapped in new command data, which sets the parameter to
                    // that data. A null command clears CommandData and so triggers the reset in
                    // the coercion above.
                    ICommand command = e.NewValue as ICommand;
                    if (command != null)
                        SetCommandData(s, new NewCommandData(command));
                    else
                        SetCommandData(s, null);
                }));

        #endregion

        #region Attached properties

        // MappedElement

        private static MappedElement GetMappedElement(DependencyObject obj)
        {
            return (MappedElement)obj.GetValue(MappedElementProperty);
        }

        private static void SetMappedElement(DependencyObject obj, MappedElement value)
        {
            obj.SetValue(MappedElementProperty, value);
        }

        // CommandMappingsSource

        ///<summary>
        /// Gets the command bindings mappings source for the specified element.
        ///</summary>
        /// <param name="obj">The element.</param>
        ///<returns>The command binding mappings source.</returns>
        public static IList<CommandMapping> GetCommandMappingsSource(DependencyObject obj)
        {
            return (IList<CommandMapping>)obj.GetValue(CommandMappingsSourceProperty);
        }

        ///<summary>
        /// Sets the command bindings mappings source for the specified element.
        ///</summary>
        /// <param name="obj">The element.</param>
        /// <param name="value">The command bindings mappings source.</param>
        public static void SetCommandMappingsSource(DependencyObject obj, IList<CommandMapping> value)
        {
            obj.SetValue(CommandMappingsSourceProperty, value);
        }

        // CommandData

        /// <summary>
        /// Gets the <see cref="NewCommandData"/> for the specified element.
        /// </summary>
        /// <param name="obj">The element.</param>
        /// <returns>The command data.</returns>
        public static NewCommandData GetCommandData(DependencyObject obj)
        {
            return (NewCommandData)obj.GetValue(CommandDataProperty);
        }

        /// <summary>
        /// Sets the <see cref="NewCommandData"/> for the specified element.
        /// </summary>
        /// <param name="obj">The element.</param>
        /// <param name="value">The command data.</param>
        public static void SetCommandData(DependencyObject obj, NewCommandData value)
        {
            obj.SetValue(CommandDataProperty, value);
        }

        // CommandDataCommand.

        /// <summary>
        /// Gets the command data command for the element.
        /// </summary>
        /// <param name="obj">The element.</param>
        /// <returns>The command data command.</returns>
        public static NewCommandData GetCommandDataCommand(DependencyObject obj)
        {
            // The property holds an ICommand, which is wrapped here in command data.
            ICommand command = obj.GetValue(CommandDataCommandProperty) as ICommand;
            return command != null ? new NewCommandData(command) : null;
        }

        /// <summary>
        /// Sets a command data command for the element.
        /// </summary>
        public static void SetCommandDataCommand(DependencyObject obj, NewCommandData value)
        {
            obj.SetValue(CommandDataCommandProperty, value != null ? value.Command : null);
        }

        #endregion Methods

        #region Utility methods

        private static void BindingsChanged(UIElement element, IList<CommandMapping> newSource, IList<CommandMapping> oldSource)
        {
            // A tracker is created only when a source is being set; clearing the source on an
            // element without a tracker does nothing.
            MappedElement mappedElement = GetMappedElement(element);
            if (mappedElement == null && newSource != null)
                mappedElement = new MappedElement(element);

            if (mappedElement != null)
                mappedElement.BindingsChanged(newSource, oldSource);

            // Clearing the source also drops the tracker, so the next source starts from a new one
            // after the old bindings were removed.
            if (newSource != null)
                SetMappedElement(element, mappedElement);
            else
                element.ClearValue(MappedElementProperty);

        }

        /// <summary>
        /// Tracks the bindings this class added to one element, so they can be removed exactly,
        /// without touching bindings added by others.
        /// </summary>
        private sealed class MappedElement
        {
            private UIElement element;
            private CommandBinding[] bindings;

            internal MappedElement(UIElement element)
            {
                this.element = element;
            }

            internal void BindingsChanged(IList<CommandMapping> newSource, IList<CommandMapping> oldSource)
            {
                // The handler is detached from the old source before the bindings are rebuilt, so
                // a stale list cannot rebuild the bindings after it has been replaced.
                INotifyCollectionChanged oldSourceAsNofifying = oldSource as INotifyCollectionChanged;
                if (oldSourceAsNofifying != null)
                    oldSourceAsNofifying.CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);

                this.UpdateBindings(newSource);

                INotifyCollectionChanged newsourceAsNotifying = newSource as INotifyCollectionChanged;
                if (newsourceAsNotifying != null)
                    newsourceAsNotifying.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
            }

            private void UpdateBindings(IList<CommandMapping> bindingSource)
            {
                // Only the bindings recorded in the array are removed; other entries in the
                // element's CommandBindings are left alone.
                CommandBindingCollection commandBindingMappings = element.CommandBindings;
                // Remove current bindings
                if (this.bindings != null)
                {
                    foreach (var commandBinding in this.bindings)
                        commandBindingMappings.Remove(commandBinding);
                }

                // Add to the new bindings.
                if (bindingSource != null)
                {
                    // The array is sized from Count before enumerating. If the list changes during
                    // enumeration, the enumerator throws.
                    this.bindings = new CommandBinding[bindingSource.Count];
                    int i = 0;
                    foreach (var commandMapping in bindingSource)
                    {
                        CommandBinding commandBinding = new CommandBinding(commandMapping.FromCommand,
                            (s, e) =>
                            {
                                // A mapping with no target leaves the event unhandled, so the
                                // routed command keeps bubbling to outer handlers.
                                if (commandMapping.ToCommand != null)
                                {
                                    commandMapping.ToCommand.Execute(e.Parameter);
                                    e.Handled = true;
                                }
                            },
                            (s, e) =>
                            {
                                if (commandMapping.ToCommand != null)
                                {
                                    // Once a target exists the query is always marked handled, so
                                    // a false result disables the source command instead of
                                    // letting an outer binding enable it.
                                    bool canExecute = commandMapping.ToCommand.CanExecute(e.Parameter);
                                    e.CanExecute = canExecute;
                                    e.Handled = true;
                                }
                            });

                        commandBindingMappings.Add(commandBinding);
                        this.bindings[i] = commandBinding;
                        i++;
                    }
                }
                else
                {
                    this.bindings = null;
                }
            }

            private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Any change to the collection rebuilds every binding from scratch, whatever the
                // kind of change.
                this.UpdateBindings((IList<CommandMapping>)sender);
            }

            private class MappedCommandBinding : CommandBinding
            {
            }

        }

        #endregion Utility Methods

        /// <summary>
        /// Reports not executable and never raises CanExecuteChanged, so the add and remove
        /// accessors drop handlers and hold no references.
        /// </summary>
        private class EmptyCommand : ICommand
        {
            #region ICommand Members

            public bool CanExecute(object parameter)
            {
                return false;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public void Execute(object parameter)
            {
            }
            #endregion
        }
    }
    /// <summary>
    /// Defines the one-level command mapping, i.e. a mapping from a command, such as a Ctrl-F menu command,
    /// to an UICommand.
    /// </summary>
    public class CommandMapping
    {
        /// <summary>
        /// Both commands are fixed at construction. A null target is allowed, and the binding then
        /// ignores the trigger.
        /// </summary>
        private ICommand fromCommand;
        private ICommand toCommand;

        ///<summary>
        /// Initializes a new <see cref="CommandMapping"/> with the mapping to invoke the
        /// <paramref name="toCommand"/> when the <paramref name="fromCommand"/> is invoked.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping to invoke the <paramref name="toCommand">target command</paramref>.</param>
        /// <param name="toCommand">The target command that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        public CommandMapping(ICommand fromCommand, ICommand toCommand)
        {
            this.fromCommand = fromCommand;
            this.toCommand = toCommand;
        }

        ///<summary>
        /// Initializes a new <see cref="CommandMapping"/> with the mapping to invoke the
        /// <paramref name="executeMethod">specified execute method</paramref> when the <paramref name="fromCommand"/> is invoked.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping to invoke the <paramref name="executeMethod">execute method</paramref>.</param>
        /// <param name="executeMethod">The execute method that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        /// <param name="canExecuteMethod">A method that checks whether the <paramref name="executeMethod">execute method</paramref> can be executed.</param>
        public CommandMapping(ICommand fromCommand, Action executeMethod, Func<bool> canExecuteMethod)
            : this(fromCommand, new DevExpress.Mvvm.DelegateCommand(executeMethod, canExecuteMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="CommandMapping"/> with the mapping to invoke the
        /// <paramref name="executeMethod">specified execute method</paramref> when the <paramref name="fromCommand"/> is invoked.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping to invoke the <paramref name="executeMethod">execute method</paramref>.</param>
        /// <param name="executeMethod">The execute method that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        public CommandMapping(ICommand fromCommand, Action executeMethod)
            : this(fromCommand, new DevExpress.Mvvm.DelegateCommand(executeMethod))
        {
        }

        /// <summary>
        /// Gets the command that triggers the mapping to invoke the <see cref="ToCommand">target command</see>.
        /// </summary>
        public ICommand FromCommand
        {
            get { return this.fromCommand; }
        }

        /// <summary>
        /// Gets the target command that will be executed when the mapping is triggered by the <see cref="FromCommand"/>
        /// </summary>
        public ICommand ToCommand
        {
            get { return this.toCommand; }
        }
    }

    ///<summary>
    /// Defines the command mapping including a command parameter mapping, using the specified strongly typed
    /// parameter for the target command.
    ///</summary>
    /// <typeparam name="T">The type of the parameter to pass to the target command.</typeparam>
    public class CommandMapping<T> : CommandMapping
    {
        ///<summary>
        /// Initializes a new <see cref="CommandMapping{T}"/> with the mapping to invoke the
        /// <paramref name="executeMethod">specified execute method</paramref> when the <paramref name="fromCommand"/> is invoked.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping to invoke the <paramref name="executeMethod">execute method</paramref>.</param>
        /// <param name="executeMethod">The execute method that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        /// <param name="canExecuteMethod">A method that checks whether the <paramref name="executeMethod">execute method</paramref> can be executed.</param>
        public CommandMapping(ICommand fromCommand, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(fromCommand, new DevExpress.Mvvm.DelegateCommand<T>(executeMethod, canExecuteMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="CommandMapping{T}"/> with the mapping to invoke the
        /// <paramref name="executeMethod">specified execute method</paramref> when the <paramref name="fromCommand"/> is invoked.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping to invoke the <paramref name="executeMethod">execute method</paramref>.</param>
        /// <param name="executeMethod">The execute method that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        public CommandMapping(ICommand fromCommand, Action<T> executeMethod)
            : base(fromCommand, new DevExpress.Mvvm.DelegateCommand<T>(executeMethod))
        {
        }
    }

    ///<summary>
    /// Defines a collections of <see cref="CommandMapping"/> instances.
    ///</summary>
    public class CommandMappingCollection : System.Collections.ObjectModel.ObservableCollection<CommandMapping>
    {
        ///<summary>
        /// Initializes a new <see cref="CommandMappingCollection"/> instance.
        ///</summary>
        public CommandMappingCollection()
            : base()
        {
        }

        ///<summary>
        /// Adds a new mapping from the specified <paramref name="fromCommand"/> to a command
        /// created from the specified execute and from methods.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping.</param>
        /// <param name="executeMethod">A delegate that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        /// <param name="canExecuteMethod">A delegate that checked if the execute method can be executed.</param>
        public void Add(ICommand fromCommand, Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.Add(new CommandMapping(fromCommand, executeMethod, canExecuteMethod));
        }

        ///<summary>
        /// Adds a new mapping from the specified <paramref name="fromCommand"/> to a command
        /// created from the specified execute method.
        ///</summary>
        /// <param name="fromCommand">The command that triggers the mapping.</param>
        /// <param name="executeMethod">A delegate that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        public void Add(ICommand fromCommand, Action executeMethod)
        {
            this.Add(new CommandMapping(fromCommand, executeMethod));
        }

        ///<summary>
        /// Adds a new mapping with a command parameter mapping from the specified <paramref name="fromCommand"/> to a command
        /// created from the specified execute and from methods.
        ///</summary>
        /// <typeparam name="T">The type of the parameter that will be passed to the target command.</typeparam>
        /// <param name="fromCommand">The command that triggers the mapping.</param>
        /// <param name="executeMethod">A delegate that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        /// <param name="canExecuteMethod">A delegate that checked if the execute method can be executed.</param>
        public void Add<T>(ICommand fromCommand, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.Add(new CommandMapping<T>(fromCommand, executeMethod, canExecuteMethod));
        }

        ///<summary>
        /// Adds a new mapping from the specified <paramref name="fromCommand"/> to a command
        /// created from the specified execute method.
        ///</summary>
        /// <typeparam name="T">The type of the parameter that will be passed to the target command.</typeparam>
        /// <param name="fromCommand">The command that triggers the mapping.</param>
        /// <param name="executeMethod">A delegate that will be executed when the <paramref name="fromCommand"/> is triggered.</param>
        public void Add<T>(ICommand fromCommand, Action<T> executeMethod)
        {
            this.Add(new CommandMapping<T>(fromCommand, executeMethod));
        }
    }

    /// <summary>
    /// The command data of a UI command.
    /// </summary>
    public class UiCommandData
    {
        ///<summary>
        /// Initializes a new <see cref="UiCommandData"/> with the specified command and a default <see cref="UiCommandState"/>
        /// instance.
        ///</summary>
        /// <param name="command">The command.</param>
        public UiCommandData(ICommand command)
        {
            this.Command = command;
            // The state is never null: each constructor supplies a default when none is given.
            this.State = new UiCommandState();
        }

        ///<summary>
        /// Initializes a new <see cref="UiCommandData"/> instance with the specified command and UI command state.
        ///</summary>
        /// <param name="command">The command.</param>
        /// <param name="state">The UI command state.</param>
        public UiCommandData(ICommand command, UiCommandState state)
        {
            this.Command = command;
            this.State = state ?? new UiCommandState();
        }

        ///<summary>
        /// Initializes a new <see cref="UiCommandData"/> instance with the specified command and
        /// a <see cref="UiCommandState"/> instance, whose <see cref="UiCommandState.Text"/> property
        /// is set to the specified text.
        ///</summary>
        /// <param name="command">The command.</param>
        /// <param name="text">The command text.</param>
        public UiCommandData(ICommand command, string text)
        {
            this.Command = command;
            this.State = new UiCommandState(text);
        }

        ///<summary>
        /// Initializes a new <see cref="UiCommandData"/> instance with the display templates of a command;
        /// the first one is the default.
        ///</summary>
        /// <param name="templates">The templates.</param>
        public UiCommandData(params UiCommandDataTemplate[] templates)
        {
            this.Templates = templates;
            this.State = new UiCommandState(templates.Length > 0 ? templates[0].Text : null);
        }

        /// <summary>
        /// Gets the display templates of the command.
        /// </summary>
        public UiCommandDataTemplate[] Templates { get; private set; }

        /// <summary>
        /// Gets the underlying command.
        /// </summary>
        public ICommand Command { get; private set; }

        /// <summary>
        /// Gets the state associated with the command.
        /// </summary>
        public UiCommandState State { get; private set; }
    }
}
