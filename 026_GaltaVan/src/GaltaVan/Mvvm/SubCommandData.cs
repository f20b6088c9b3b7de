using System.Collections.Generic;
using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Describes a sub-command, which can have one or more child commands.
    /// </summary>
    public class SubCommandData : NewCommandData
    {
        ///<summary>
        /// Initializes a new <see cref="SubCommandData"/> instance.
        ///</summary>
        /// <param name="commands">The child commands.</param>
        public SubCommandData(IList<NewCommandData> commands)
            : base((ICommand)null)
        {
            // The constructor routes through the setter and raises Commands even during
            // construction; a null list is accepted.
            Commands = commands;
        }

        IList<NewCommandData> commands;
        /// <summary>
        /// Gets the child commands.
        /// </summary>
        public IList<NewCommandData> Commands
        {
            get
            {
                return commands;
            }
            set
            {
                // Reference comparison only: changing the contents of the same list raises
                // nothing, so callers have to assign a new list for bindings to refresh.
                if (commands != value)
                {
                    commands = value;
                    RaisePropertyChanged("Commands");
                }
            }
        }
    }
}
