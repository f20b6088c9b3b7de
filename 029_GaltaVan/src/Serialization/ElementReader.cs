/*
 * Describes one expected child element for HierarchicalReader.ReadUnorderedElements, which matches
 * ElementName against each child's local name and, for a non-empty child, invokes Action with the
 * reader or, when Action is null, sets the public instance property of the same name on the
 * destination object from the element content.
 */
using System;
using System.Linq;

namespace GaltaVan.Serialization
{
    /// <summary>
    /// Provides the ability to read elements from a hierarchical reader without concern for order and cardinality.
    /// </summary>
    public sealed class ElementReader
    {
        private string m_elementName;
        private ReaderAction m_action;
        private object m_defaultValue;
        private bool m_hasDefaultValue;

        public ElementReader( string elementName, ReaderAction action )
        {
            m_elementName = elementName;
            m_action = action;
        }

        public ElementReader( string elementName, object defaultValue )
        {
            m_elementName = elementName;
            m_defaultValue = defaultValue;
            // Kept as a separate flag so that a null default value can be told apart from having
            // no default at all.
            m_hasDefaultValue = true;
        }

        public ElementReader( string elementName )
        {
            m_elementName = elementName;
        }

        public string ElementName
        {
            get { return m_elementName; }
        }

        public ReaderAction Action
        {
            get { return m_action; }
        }

        public object DefaultValue
        {
            get { return m_defaultValue; }
        }

        public bool HasDefaultValue
        {
            get { return m_hasDefaultValue; }
        }
    }
}
