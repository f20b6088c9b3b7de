/*
 * Models single parsed filter conditions that can be queried by the property names they test.
 */
using System;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public abstract class SimpleOperator
    {
        public bool ContainsProperty(string propertyName, bool matchAll)
        {
            return ContainsProperties(new[] { propertyName }, matchAll);
        }

        public abstract bool ContainsProperties(string[] properties, bool matchAll);
    }

    public class SimplePropertyOperator : SimpleOperator
    {
        public string PropertyName;
        public SimpleOperatorType Type;
        public object Value;

        public override bool ContainsProperties(string[] properties, bool matchAll)
        {
            // Matches only a one-name array equal to PropertyName; matchAll does not change the
            // result, so ['A','B'] never matches.
            return properties != null && properties.Length == 1 && properties[0] == PropertyName;
        }
    }
}
