using System;
using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    ///<summary>
    /// A command that runs the handlers bound to it in <see cref="DirectCommandManager.CommandBindings"/>,
    /// without routing through the element tree.
    ///</summary>
    public class DirectCommand : ICommand
    {
        private readonly string name;

        public DirectCommand(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return DirectCommandManager.CanExecute(this, parameter);
        }

        public void Execute(object parameter)
        {
            DirectCommandManager.Executed(this, parameter);
        }
    }
}
