using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Describes a separator command.
    /// </summary>
    public class SeparatorCommandData : NewCommandData
    {
        ///<summary>
        /// Initializes a new <see cref="SeparatorCommandData"/> instance.
        ///</summary>
        public SeparatorCommandData()
            : base((ICommand)null)
        {

        }
    }
}
