using System;

namespace GaltaVan.Serialization
{
    /// <summary>
    /// Read only on the exact class; inherited attributes are not considered when the name is
    /// looked up.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class )]
    public class SerializationNameAttribute : Attribute
    {
        private string m_serializationName;

        public SerializationNameAttribute( string serializationName )
        {
            m_serializationName = serializationName;
        }

        /// <summary>
        /// Gets the name to use when serializing the containing type.
        /// </summary>
        public string SerializationName
        {
            get { return m_serializationName; }
        }
    }
}
