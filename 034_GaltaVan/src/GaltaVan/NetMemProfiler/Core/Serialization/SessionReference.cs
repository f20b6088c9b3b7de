/*
 * Identifies a saved session by its id and by absolute and relative file paths, usable as an XML
 * root or inside a real-time source reference.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlRoot(Namespace="http://schemas.example/memprofiler", IsNullable=false)]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class SessionReference
    {
        /// <summary>
        /// A null id is not written to XML, while the data contract writes all three fields.
        /// </summary>
        [DefaultValue(null)]
        [DataMember]
        public String SessionId;

        [DataMember]
        public String AbsolutePath;

        [DataMember]
        public String RelativePath;
    }
}
