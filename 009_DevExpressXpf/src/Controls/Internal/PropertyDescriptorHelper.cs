/*
 * Reads a value at a dotted property path such as "A.B" through TypeDescriptor. It returns an
 * empty Option when the object or path is null, or when a step cannot be resolved. Each segment
 * becomes a PropertyPathElement that holds the object, its PropertyDescriptor and the value read,
 * and each element reads from the value of the one before it.
 */
using System.Linq;
using System.ComponentModel;
using System;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Controls.Internal {
    public static class PropertyDescriptorHelper {
        static char PropertiesSeparator = '.';
        public static Option<object> TryGetMemberValue(object obj, string propertyPath) {
            if (obj == null || propertyPath == null) 
                return Option<object>.Empty;
            return GetPropertyPathElement(obj, propertyPath).PropertyValue;
        }
        public static PropertyPathElement GetPropertyPathElement(object obj, string propertyPath) {
            string[] propertiesPath = GetPropertiesPath(propertyPath);
            PropertyPathElement propertyPathElement = new PropertyPathElement(obj, propertiesPath.First());
            // For "A.B", the first element reads A from obj and the next reads B from that value;
            // the predicate ends the walk once an element has no value.
            return propertiesPath.Skip(1).AggregateUntil(propertyPathElement,
                    (pathElement, propertyName) => new PropertyPathElement(pathElement.PropertyValue.ToValue(), propertyName),
                    pathElement => !pathElement.HasValue);
        }
        static string[] GetPropertiesPath(string propertiesPath) {
            // Split never returns an empty array, so First always succeeds; an empty path yields a
            // single empty segment.
            return propertiesPath.Split(PropertiesSeparator);
        }

        public class PropertyPathElement {
            public object PropertyObject { get; private set; }
            public Option<object> PropertyValue { get; private set; }
            public PropertyDescriptor Property { get; private set; }
            public bool HasValue { get { return PropertyValue.HasValue; } }
            public PropertyPathElement(object propertyObject, string propertyName) {
                PropertyObject = propertyObject;
                Property = GetProperty(propertyObject, propertyName);
                // The name indexer returns null when no property has that name, and the value is
                // then left empty.
                PropertyValue = Property.WithOption(x => x.GetValue(propertyObject));
            }
            PropertyDescriptor GetProperty(object propertyObject, string propertyName) {
                // The string indexer of PropertyDescriptorCollection matches names
                // case-sensitively.
                return TypeDescriptor.GetProperties(propertyObject)[propertyName];
            }
        }
    }
}
