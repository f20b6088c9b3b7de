using System.ComponentModel;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Helpers for property-changed handlers.
    /// </summary>
    public static class PropertyChangedEventArgsExtensions
    {
        /// <summary>
        /// True when the event tells of a change of propertyName. An empty or null property name
        /// means that all properties changed, so it matches every name.
        /// </summary>
        public static bool IsPropertyChanged(this PropertyChangedEventArgs e, string propertyName)
        {
            return string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName;
        }
    }
}
