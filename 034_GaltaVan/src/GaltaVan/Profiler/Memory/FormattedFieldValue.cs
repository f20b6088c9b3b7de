/*
 * Holds a short and a long text form of a formatted field value, and the single-argument
 * constructor uses one string for both.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    public class FormattedFieldValue
    {
        /// <summary>
        /// Both strings are fixed at construction and returned exactly as they were passed,
        /// including null.
        /// </summary>
        readonly string valueString;
        readonly string longValueString;

        public FormattedFieldValue( string valueString, string longValueString)
        {
            this.valueString = valueString;
            this.longValueString = longValueString;
        }

        public FormattedFieldValue( string valueString )
            : this(valueString, valueString)
        {}

        public string ValueText
        {
            get { return this.valueString;}
        }

        public string LongValueText
        {
            get { return this.longValueString; }
        }
    }
}
