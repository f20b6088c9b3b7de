/*
 * Points a real-time source at a saved session and the execution-context filter applied to that
 * session's data.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimeSourceReference
    {
        public RealTimeSourceReference()
        {
        }

        [DataMember]
        public SessionReference Session { get; set; }

        [DataMember]
        public SessionExecutionContextFilterDefinition Filter { get; set; }
    }
}
