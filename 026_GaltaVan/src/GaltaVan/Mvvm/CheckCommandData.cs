using System;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Describes a toggle command.
    /// </summary>
    public class CheckCommandData : NewCommandData
    {
        ///<summary>
        /// Initializes a new <see cref="CheckCommandData"/> instance, with the
        /// specified command.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        /// <param name="canExecuteMethod">The method that determines if the commands can be executed.</param>
        public CheckCommandData(Action<CheckCommandData> executeMethod, Func<CheckCommandData, bool> canExecuteMethod)
            : base(new DelegateCommand<CheckCommandData>(executeMethod, canExecuteMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="CheckCommandData"/> instance,
        /// with the specific command.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        public CheckCommandData(Action<CheckCommandData> executeMethod)
            : base(new DelegateCommand<CheckCommandData>(executeMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="CheckCommandData"/> instance, with the
        /// specified command.
        ///</summary>
        /// <param name="command">The command.</param>
        public CheckCommandData(ICommand command)
            : base(command)
        {
        }

        ///<summary>
        /// Initializes a new <see cref="CheckCommandData"/> instance.
        ///</summary>
        public CheckCommandData()
        {
        }


        /// <summary>
        /// The checked state is held only here and is raised as IsChecked. The command does not
        /// toggle it; the execute delegate, which receives this instance as its parameter, has to
        /// flip it.
        /// </summary>
        bool isChecked;
        /// <summary>
        /// Tells if the command "toggle" or check be should toggled.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            // This only notifies when the value actually changes, so setting the current state
            // again does not re-trigger bound toggle buttons.
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }
    }
}
