#region Using Directives

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using GaltaVan.NetMemProfiler.Properties;

#endregion

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Dependency object that also raises INotifyPropertyChanged, so subclasses can mix dependency
    /// properties with plain notifying properties.
    /// </summary>
    public class DependencyObservableBase : DependencyObject, INotifyPropertyChanged
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyObservableBase" /> class.
        /// </summary>
        public DependencyObservableBase()
        {
        }

        #endregion Construction and Destruction

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Nested Types

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises a PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="memberName">
        /// The name of the property to raise the PropertyChanged event
        /// for.
        /// </param>
        protected virtual void RaisePropertyChanged(
            [CallerMemberName] string memberName = "")
        {
            // The event is null while nobody is subscribed; the check keeps the raise from
            // throwing when no view is bound.
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(memberName));
            }
        }

        #endregion Protected Methods

        #region Private Methods

        #endregion Private Methods
    }
}
