using System;
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;
using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Describes the command with it's associated traits.
    /// </summary>
    /// <remarks>
    /// The <see cref="NewCommandData"/> class mimics the DXs CommandData class,
    /// since we where less than dedicated to removing the dependency on DX.
    /// This class might be replaces by something more elegant in a future
    /// version.
    /// </remarks>
    public class NewCommandData : ObservableBase
    {
        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance.
        ///</summary>
        public NewCommandData()
        {
            // Commands start visible; every other constructor chains here so a menu item shows
            // unless a caller hides it.
            visible = true;
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance,
        /// with the associated execute and and can execute methods.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        /// <param name="canExecuteMethod">The method that determines if the commands can be executed.</param>
        public NewCommandData(Action<NewCommandData> executeMethod, Func<NewCommandData, bool> canExecuteMethod)
            : this()
        {
            // The command parameter is this instance, so the execute and can-execute delegates
            // always receive the data object that owns them.
            this.Command = new DelegateCommand<NewCommandData>(executeMethod, canExecuteMethod);
            this.CommandParameter = this;
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance,
        /// with the associated execute method.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        public NewCommandData(Action<NewCommandData> executeMethod)
            : this()
        {
            this.Command = new DelegateCommand<NewCommandData>(executeMethod);
            this.CommandParameter = this;
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance, with the associated execute
        /// and can execute methods.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        /// <param name="canExecuteMethod">The method that determines if the commands can be executed.</param>
        public NewCommandData(Action executeMethod, Func<bool> canExecuteMethod)
            : this()
        {
            // No command parameter is set here, because the parameterless delegates would ignore
            // it anyway.
            this.Command = new DelegateCommand(executeMethod, canExecuteMethod);
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance, with the execute method.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        public NewCommandData(Action executeMethod)
            : this()
        {
            this.Command = new DelegateCommand(executeMethod);
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance, with the specified command.
        ///</summary>
        /// <param name="command">The command to associated with the <see cref="NewCommandData"/> instance.</param>
        public NewCommandData(ICommand command)
            : this()
        {
            // Passing a null command leaves Command unset. Separators and sub-commands rely on
            // this so they carry no action, yet CommandParameter still points at the instance.
            this.Command = command;
            this.CommandParameter = this;
        }

        ///<summary>
        /// Initializes a new <see cref="NewCommandData"/> instance, with the specified command.
        /// The command parameter is set to the given value.
        ///</summary>
        /// <param name="command">The command to associated with the <see cref="NewCommandData"/> instance.</param>
        /// <param name="commandParameter">The parameter passed to the command.</param>
        public NewCommandData(ICommand command, object commandParameter)
            : this()
        {
            this.Command = command;
            // The given parameter is passed to the command, so a typed command built by Create
            // receives the value passed in.
            this.CommandParameter = commandParameter;
        }

        /// <summary>
        /// Creates a new <see cref="NewCommandData"/> with the specified parameter and delegates. The 
        /// command parameter will be set to the specified parameter. 
        /// </summary>
        public static NewCommandData Create<T>(T parameter, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            // The parameter picks the generic type T and becomes the command parameter.
            return new NewCommandData(new DelegateCommand<T>(executeMethod, canExecuteMethod), parameter);
        }

        private ICommand command;
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public ICommand Command
        {
            get { return command; }
            set
            {
                // Command is write-once: a null command may be replaced, but once set it can only
                // be assigned the same reference again, and any other value throws. No change
                // notification is raised because the value never changes after it is set.
                if (command != value)
                {
                    if (command != null)
                        throw new InvalidOperationException("Command for CommandData cannot be changed.");
                    command = value;
                }
            }
        }

        private object commandParameter;
        /// <summary>
        /// Gets or sets the parameter associated with the command.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return commandParameter;
            }
            set
            {
                // CommandParameter is write-once too and compares by reference. Because the
                // constructors fill it, setting it afterwards to anything but this instance
                // throws.
                if (commandParameter != value)
                {
                    if (commandParameter != null)
                        throw new InvalidOperationException("CommandParameter for CommandData cannot be changed.");
                    commandParameter = value;
                }
            }
        }
        bool isDefault;
        /// <summary>
        /// Indicates whether the command is the default one.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    RaisePropertyChanged("IsDefault");
                }
            }
        }

        string text;
        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (text != value)
                {
                    text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }
        string hint;
        /// <summary>
        /// Gets or sets hint for the command.
        /// </summary>
        public string Hint
        {
            get
            {
                return hint;
            }
            set
            {
                if (hint != value)
                {
                    hint = value;
                    RaisePropertyChanged("Hint");
                }
            }
        }
        /// <summary>
        /// This field is set to true by the default constructor, so it does not start at the bool
        /// default.
        /// </summary>
        bool visible;
        /// <summary>
        /// Indicates whether the command should be visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RaisePropertyChanged("Visible");
                }
            }
        }
        /// <summary>
        /// Compared by reference, so assigning an equal but distinct image source still raises
        /// Glyph.
        /// </summary>
        System.Windows.Media.ImageSource glyph;
        /// <summary>
        /// Gets or sets the glyph of the command.
        /// </summary>
        public System.Windows.Media.ImageSource Glyph
        {
            get { return glyph; }
            set
            {
                if (glyph != value)
                {
                    glyph = value;
                    RaisePropertyChanged("Glyph");
                }
            }
        }
    }
 }
