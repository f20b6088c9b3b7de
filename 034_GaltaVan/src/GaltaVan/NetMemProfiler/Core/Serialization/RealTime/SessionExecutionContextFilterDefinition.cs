/*
 * Describes which execution contexts of a session to include, as one entry per process carrying
 * runtime, app domain and thread ids.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    public class SessionExecutionContextFilterDefinition
    {
        public SessionExecutionContextFilterDefinition()
        {
        }

        /// <summary>
        /// No wrapper element: each filter appears as a repeated ProcessFilter child directly under
        /// the definition.
        /// </summary>
        [DataMember]
        [XmlElement(ElementName="ProcessFilter")]
        public ProcessExecutionContextFilterDefinition[] ProcessFilters { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    public class ProcessExecutionContextFilterDefinition
    {
        public ProcessExecutionContextFilterDefinition()
        {
        }

        /// <summary>
        /// Written as an XML attribute on the ProcessFilter element, while the three unsigned ids
        /// below are child elements.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public Int32 ProcessId { get; set; }

        [DataMember]
        public UInt32 RuntimeId { get; set; }

        [DataMember]
        public UInt32 AppDomainId { get; set; }

        [DataMember]
        public UInt32 ThreadId { get; set; }
    }
}
