using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace GaltaVan.Serialization
{
    /// <summary>
    /// Provides support the hierarchical serialization pattern.
    /// </summary>
    public class HierarchicalWriter
    {
        private XmlWriter m_writer;

        /// <summary>
        /// Initializes the hierarchical writer with an existing XmlWriter instance.
        /// </summary>
        /// <param name="writer">The XmlWriter that should be used by the hierarchical writer.</param>
        public HierarchicalWriter( XmlWriter writer )
        {
            m_writer = writer;
        }

        /// <summary>
        /// Writes an array of strings inside a container element.
        /// </summary>
        /// <param name="items">The items to write.</param>
        /// <param name="elementName">The name of the container element the items should be serialized into.</param>
        /// <param name="itemElementName">The name of the element that each string should be serialized into.</param>
        public void WriteStringArrayElement( ICollection<string> items, string elementName, string itemElementName )
        {
            // An empty collection still produces an empty container element.
            m_writer.WriteStartElement( elementName );
            foreach( string item in items )
            {
                // WriteElementString escapes the text, so the string reads back unchanged through
                // ReadStringArray.
                m_writer.WriteElementString( itemElementName, item );
            }
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the items of a string collection using the specified item element name.
        /// </summary>
        /// <param name="items">The items to write.</param>
        /// <param name="itemElementName">The name of the element that each string should be serialized into.</param>
        public void WriteStringArray( ICollection<string> items, string itemElementName )
        {
            // No container is written; the caller has to enclose the items in an element of its
            // own.
            foreach( string item in items )
                m_writer.WriteElementString( itemElementName, item );
        }

        /// <summary>
        /// Writes simple bool value with the specified element name.
        /// </summary>
        /// <param name="name">The name of the value element.</param>
        /// <param name="value">The value to write.</param>
        public void Write( string name, bool value )
        {
            // XmlConvert writes culture-independent lowercase "true" or "false", which ReadBoolean
            // accepts.
            m_writer.WriteElementString( name, XmlConvert.ToString( value ) );
        }

        /// <summary>
        /// Writes simple int value with the specified element name.
        /// </summary>
        /// <param name="name">The name of the value element.</param>
        /// <param name="value">The value to write.</param>
        public void Write( string name, int value )
        {
            // XmlConvert keeps the format culture-independent, for example -5 is written as "-5"
            // without grouping, so ReadInt can parse it.
            m_writer.WriteElementString( name, XmlConvert.ToString( value ) );
        }

        /// <summary>
        /// Writes simple string value with the specified element name.
        /// </summary>
        /// <param name="name">The name of the value element.</param>
        /// <param name="value">The value to write.</param>
        public void Write( string name, string value )
        {
            m_writer.WriteElementString( name, value );
        }

        /// <summary>
        /// Writes a passed in start element and its namespace to the hierarchical writer.
        /// </summary>
        /// <param name="elementName">The name of the element to write</param>
        /// <param name="ns">The namespace of the element to write</param>
        public void WriteStartElement(string elementName, string ns)
        {
            m_writer.WriteStartElement(elementName, ns);
        }

        /// <summary>
        /// Writes a passed in start element to the hierarchical writer.
        /// </summary>
        /// <param name="elementName">The name of the element to write</param>
        public void WriteStartElement(string elementName)
        {
            m_writer.WriteStartElement(elementName);
        }

        /// <summary>
        /// Writes a passed in attribute to the hiearchical writer.
        /// </summary>
        /// <param name="name">The name of the attribute</param>
        /// <param name="value">The value of the attribute</param>
        public void WriteAttribute(string name, string value)
        {
            m_writer.WriteAttributeString(name, value);
        }

        /// <summary>
        /// Writes a passed in end element to the hierarchical writer. 
        /// </summary>
        public void WriteEndElement()
        {
            m_writer.WriteEndElement();
        }
    }
}
