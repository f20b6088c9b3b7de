/*
 * Serializable pair of process names and a ProcessFilterType, readable by both XmlSerializer and
 * the DataContract serializer.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
    [Serializable]
    [XmlType( Namespace = "http://schemas.profiler.example/memprofiler" )]
    [DataContract( Namespace="http://schemas.profiler.example/memprofiler" )]
    public class ProcessFilter
    {
        [DataMember]
        public string[] ProcessNames { get; set; }

        [DataMember]
        public ProcessFilterType FilterType { get; set; }
    }
}
