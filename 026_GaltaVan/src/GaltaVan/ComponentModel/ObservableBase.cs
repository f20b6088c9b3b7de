using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Base of the notifying view models: every change is raised with its PropertyType, through
    /// PropertyChangedEventArgsEx.
    /// </summary>
    public class ObservableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a PropertyChanged event for a property whose type is not given.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string memberName = "")
        {
            RaisePropertyChanged(PropertyType.Unknown, memberName);
        }

        /// <summary>
        /// Raises a PropertyChanged event for the specified property.
        /// </summary>
        protected virtual void RaisePropertyChanged(PropertyType propertyType, [CallerMemberName] string memberName = "")
        {
            // The event is null while nobody is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgsEx(memberName, propertyType));
            }
        }
    }
}
