/*
 * Graph display options for the real-time view, written through both XmlSerializer and
 * DataContractSerializer with one shared namespace.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimeGraphSettings
    {
        /// <summary>
        /// Sets nothing, so every flag starts false and both doubles start at 0.0 until the caller
        /// or a deserializer assigns them.
        /// </summary>
        public RealTimeGraphSettings()
        {
        }

        [DataMember]
        public Boolean ShowRecentDataGraph { get; set; }

        [DataMember]
        public Boolean IncludeZero { get; set; }

        [DataMember]
        public Boolean TimeMarkerVisible { get; set; }

        [DataMember]
        public Double RecentDataLength { get; set; }

        [DataMember]
        public Boolean UseSeparateRecentDataAxis { get; set; }

        /// <summary>
        /// AxisAutoscale is a type that is not shown here; its value is written as it stands.
        /// </summary>
        [DataMember]
        public AxisAutoscale Autoscale { get; set; }

        [DataMember]
        public Double RecentGraphRelativeSize { get; set; }
    }
}
