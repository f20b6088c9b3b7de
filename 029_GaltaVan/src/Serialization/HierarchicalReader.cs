using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace GaltaVan.Serialization
{
    /// <summary>
    /// Provides a serialization reader for hierarchical serialization.
    /// </summary>
    public class HierarchicalReader : IDisposable
    {
        /// <summary>
        /// Only set by the file-path constructor; stays null when an existing XmlReader is
        /// supplied.
        /// </summary>
        private FileStream m_fileStream;
        private XmlReader m_reader;
        /// <summary>
        /// True only when this instance opened the file itself, so Dispose closes the reader and
        /// stream only in that case.
        /// </summary>
        private bool m_disposeReader;

        /// <summary>
        /// Initializes the serialization reader to read from
        /// the specified file.
        /// </summary>
        /// <param name="filePath">The path of the file to read from.</param>
        public HierarchicalReader(string filePath)
        {
            m_fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            m_reader = XmlReader.Create(m_fileStream, new XmlReaderSettings());
            m_disposeReader = true;
        }

        /// <summary>
        /// Initializes the serialization reader with an existing XmlReader instance.
        /// </summary>
        /// <param name="reader">The XmlReader that should be used by the serialization reader.</param>
        public HierarchicalReader(XmlReader reader)
        {
            // The caller keeps ownership of this reader; Dispose will not close it.
            m_reader = reader;
        }

        /// <summary>
        /// The underlying <see cref="XmlReader"/>.
        /// </summary>
        /// <value>An XmlReader.</value>
        public XmlReader Reader
        {
            get { return m_reader; }
        }

        /// <summary>
        /// Reports the state of the reader's current node, so it must be checked before the start
        /// tag is consumed.
        /// </summary>
        public bool IsEmptyElement
        {
            get { return m_reader.IsEmptyElement; }
        }

        /// <summary>
        /// Reads a start element with the specified name, and moves the
        /// reader to the specified location in the file.
        /// </summary>
        /// <param name="name">The name of the element to read - must be an exact match.</param>
        public void ReadStartElement(string name)
        {
            m_reader.ReadStartElement(name);
        }

        /// <summary>
        /// Tried to read a start element with the specified name.
        /// </summary>
        /// <param name="name">The name of the element to read - must be an exact match.</param>
        /// <returns>True if the element was found, false if not.</returns>
        public bool TryReadStartElement(string name)
        {
            if (m_reader.IsStartElement(name))
            {
                m_reader.ReadStartElement(name);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the next element in the file.
        /// </summary>
        public void ReadStartElement()
        {
            m_reader.ReadStartElement();
        }

        /// <summary>
        /// Reads the next element if it is empty (IsEmptyElement is true).
        /// </summary>
        public void ReadEmptyElement()
        {
            // Captured before ReadStartElement, because afterwards the reader is positioned on the
            // next node and IsEmptyElement no longer describes this element.
            bool isEmpty = m_reader.IsEmptyElement;
            m_reader.ReadStartElement();
            if (!isEmpty)
                m_reader.ReadEndElement();
        }

        /// <summary>
        /// Reads the next element end tag..
        /// </summary>
        public void ReadEndElement()
        {
            m_reader.ReadEndElement();
        }

        /// <summary>
        /// Checks whether the current element has the specified name.
        /// </summary>
        /// <param name="name">The name to check for - must be an exact match.</param>
        public bool IsStartElement(string name)
        {
            return m_reader.IsStartElement(name);
        }

        /// <summary>
        /// Checks whether the current element is an element.
        /// </summary>
        public bool IsStartElement()
        {
            return m_reader.IsStartElement();
        }

        /// <summary>
        /// Reads unordered elements.
        /// 
        /// The read method will only allows one occurrence of each element.
        /// The elements are read inside the container element with the specified name.
        /// </summary>
        /// <remarks>This method does not e.g. allow 0..*
        /// occurrences of the same element.</remarks>
        /// <param name="destObject">The destination object. Only used for elements that have no read action.</param>
        /// <param name="containerElementName">The name of the container element.</param>
        /// <param name="elementReaders">The readers for each expected element. If a reader has no action the value
        /// is assigned to the matching property of destObject.</param>
        public void ReadUnorderedElements( object destObject, string containerElementName, ElementReader[] elementReaders )
        {
            // Captured before the container start tag is consumed, since the reader then moves to
            // the first child node.
            m_reader.MoveToContent();
            bool containerIsEmpty = m_reader.IsEmptyElement;
            m_reader.ReadStartElement( containerElementName );

            if( containerIsEmpty )
                return;

            // MoveToContent skips whitespace and comments; the loop ends at the container's end
            // tag.
            while( m_reader.MoveToContent() != XmlNodeType.EndElement )
            {
                if( m_reader.NodeType != XmlNodeType.Element )
                    throw new XmlException( "Start element expected" );

                // Captured before Read moves past the start tag, since both values then describe
                // the next node.
                var isEmpty = m_reader.IsEmptyElement;
                string elementName = m_reader.LocalName;

                m_reader.Read();

                // Every child element, empty or not, is matched against the reader list.
                {
                    bool foundReader = false;
                    for( int i = 0; i < elementReaders.Length; i++ )
                    {
                        var elementReader = elementReaders[i];
                        if( elementReader.ElementName == elementName )
                        {
                            // Elements that are empty are still checked against the reader list
                            // but get no value assigned.
                            if( !isEmpty )
                            {
                                if( elementReader.Action != null )
                                    elementReader.Action( this );
                                else
                                {
                                    if( destObject == null )
                                        throw new ArgumentNullException( "destObject" );

                                    // The element name must match a public instance property name
                                    // exactly.
                                    PropertyInfo prop = destObject.GetType().GetProperty( elementName, BindingFlags.Public | BindingFlags.Instance );
                                    if( prop == null )
                                        throw new InvalidOperationException( "Property '" + elementName + "' does not exist" );

                                    MethodInfo setter = prop.GetSetMethod();
                                    if( setter == null )
                                        throw new InvalidOperationException( "Property '" + elementName + "' has no set method" );

                                    // Converts the text content to the property type; content that
                                    // cannot be converted throws here.
                                    object value = m_reader.ReadContentAs( prop.PropertyType, null );
                                    setter.Invoke( destObject, new object[] { value } );
                                }
                            }
                            // Only the first reader with a matching name is used; duplicate
                            // entries in elementReaders are ignored.
                            foundReader = true;
                            break;
                        }
                    }

                    // Any child element without a matching reader aborts the whole read.
                    if( !foundReader )
                        throw new XmlException( "Unexpected element: " + elementName );

                    if( !isEmpty )
                        m_reader.ReadEndElement();
                }
            }

            // Read the end element.
            m_reader.ReadEndElement();
        }

        /// <summary>
        /// Reads an array of strings.
        /// 
        /// The array is supposed to contain item elements that
        /// contains the string values. The method will try to
        /// read until another element is encountered.
        /// </summary>
        /// <param name="localName">The name of the element to read.</param>
        /// <param name="itemElementName">The name of element the strings are contained in.</param>
        /// <returns>The read array of strings.</returns>
        public string[] ReadStringArray( string localName, string itemElementName )
        {
            m_reader.ReadStartElement( localName );

            string[] result = ReadStringArray( itemElementName );

            m_reader.ReadEndElement();

            return result;
        }

        /// <summary>
        /// Reads an array of strings.
        /// 
        /// The array is supposed to contain item elements that
        /// contains the string values. The method will try to
        /// read until another element is encountered.
        /// </summary>
        /// <param name="itemElementName">The name of element the strings are contained in.</param>
        /// <returns>The read array of strings.</returns>
        public string[] ReadStringArray( string itemElementName )
        {
            List<string> items = new List<string>();

            // Reads items until the parent's end tag; the item name is only checked by
            // ReadStartElement, which throws on any other element.
            while( m_reader.MoveToContent() != XmlNodeType.EndElement )
            {
                // An empty item element has no end tag to read, so it is added as an empty string
                // directly.
                if( m_reader.IsEmptyElement )
                {
                    m_reader.ReadStartElement( itemElementName );
                    items.Add( "" );
                }
                else
                {
                    m_reader.ReadStartElement( itemElementName );
                    items.Add( m_reader.ReadContentAsString() );
                    m_reader.ReadEndElement();
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Reads a start element with the specified name, including its
        /// specified attributes.
        /// </summary>
        /// <param name="localName">The name of the element to read.</param>
        /// <param name="attributeName">The name of the attribute to read.</param>
        /// <returns>The value of the attribute.</returns>
        public string ReadStartElementAndAttribute( string localName, string attributeName )
        {
            if( !m_reader.IsStartElement( localName ) )
                throw new XmlException();

            // Moves the reader onto the attribute node, which ReadContentAsString then reads
            // before ReadStartElement returns it to the element and consumes the tag.
            if( !m_reader.MoveToAttribute( attributeName ) )
                throw new XmlException();

            string result = m_reader.ReadContentAsString();

            m_reader.ReadStartElement();

            return result;
        }

        /// <summary>
        /// Reads a start element with the specified name, including its
        /// specified attributes.
        /// </summary>
        /// <param name="localName">The name of the element to read.</param>
        /// <param name="attributeNames">The name of the attributes to read.</param>
        /// <returns>The value of the attributes in the specified order.</returns>
        public string[] ReadStartElementAndAttributes( string localName, string[] attributeNames )
        {
            if( !m_reader.IsStartElement( localName ) )
                throw new XmlException();

            string[] result = new string[attributeNames.Length];
            for( int i = 0; i < attributeNames.Length; i++ )
            {
                // GetAttribute yields null for an attribute that is absent, so entries in the
                // result can be null.
                result[i] = m_reader.GetAttribute( attributeNames[i] );
            }

            m_reader.ReadStartElement();

            return result;
        }

        /// <summary>
        /// Releases all resources used by <see cref="HierarchicalReader"/>.
        /// </summary>
        public void Dispose()
        {
            // Resources are released only when this instance created them; references are cleared
            // in every case.
            if( m_disposeReader )
            {
                if( m_reader != null )
                    m_reader.Close();

                if( m_fileStream != null )
                    m_fileStream.Dispose();
            }

            m_reader = null;
            m_fileStream = null;
        }

        /// <summary>
        /// Reads a string value.
        /// </summary>
        /// <param name="localName">The name of the value element to read.</param>
        /// <returns>The read value.</returns>
        public string ReadString( string localName )
        {
            if( !m_reader.IsStartElement( localName ) )
                throw new XmlException();

            // Consumes the whole element, including its end tag.
            return m_reader.ReadElementContentAsString();
        }

        /// <summary>
        /// Reads an int value.
        /// </summary>
        /// <param name="localName">The name of the value element to read.</param>
        /// <returns>The read value.</returns>
        public int ReadInt( string localName )
        {
            if( !m_reader.IsStartElement( localName ) )
                throw new XmlException();

            return m_reader.ReadElementContentAsInt();
        }

        /// <summary>
        /// Reads an int value if the specified element exists.
        /// </summary>
        /// <param name="localName">The name of the value element to read.</param>
        /// <returns>The read value or <c>null</c> if the element could not be found.</returns>
        public int? TryReadInt( string localName )
        {
            if( m_reader.IsStartElement( localName ) )
            {
                // Content that is not a valid xs:int throws rather than returning null; null means
                // only that the element is absent.
                return m_reader.ReadElementContentAsInt();
            }
            else
                return null;
        }

        /// <summary>
        /// Reads an bool value.
        /// </summary>
        /// <param name="localName">The name of the value element to read.</param>
        /// <returns>The read value.</returns>
        public bool ReadBoolean( string localName )
        {
            if( !m_reader.IsStartElement( localName ) )
                throw new XmlException();

            // Accepts xs:boolean text such as "true", "false", "1" or "0".
            return m_reader.ReadElementContentAsBoolean();
        }

        /// <summary>
        /// Deserializes the next available object using serialization type mapping
        /// and reflection.
        /// 
        /// Only avaliable for types that supports the hierarchical serialization reader pattern,
        /// with a constructor accepting an HierarchicalReader as argument.
        /// </summary>
        /// <returns>The serialized object.</returns>
        public object ReadObject()
        {
            if( !m_reader.IsStartElement() )
                throw new XmlException();

            string serializationName = m_reader.LocalName;
            // The element name must have been registered before, otherwise no type can be
            // resolved.
            Type type = SerializationTypeMapper.GetSerializationType( serializationName );
            if( type == null )
                throw new XmlException( "No type registered for name '" + serializationName + "'" );

            // Non-public constructors are accepted too; the constructor is responsible for
            // consuming the element.
            ConstructorInfo ctor = type.GetConstructor( BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof( HierarchicalReader ) }, null );
            if( ctor == null )
                throw new XmlException( "No ctor found for type '" + serializationName + "'" );

            return ctor.Invoke( new object[] { this } );
        }
    }
}
