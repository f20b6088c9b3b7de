/*
 * Property-change event data that also carries a PropertyType value, fixed when the event is
 * created.
 */
using System.Linq.Expressions;

namespace GaltaVan.ComponentModel
{
    public class PropertyChangedEventArgsEx : System.ComponentModel.PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsEx(string propertyName, PropertyType propertyType) : base(propertyName)
        {
            this.PropertyType = propertyType;
        }

        public PropertyType PropertyType { get; }
    }
}
