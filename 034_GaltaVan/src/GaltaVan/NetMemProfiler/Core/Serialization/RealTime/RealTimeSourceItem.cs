/*
 * One data source in a layout: whether it is included and primary, which session and filter it
 * refers to, and optional start and end markers.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimeSourceItem
    {
        public RealTimeSourceItem()
        {
            // XmlSerializer omits IsPrimary when it is true, so a missing element reads back as
            // true only because this constructor sets it first.
            this.IsPrimary = true;
        }

        [DataMember]
        public Boolean IsIncluded { get; set; }

        [DefaultValue(true)]
        [DataMember]
        public Boolean IsPrimary { get; set; }

        [DataMember]
        public RealTimeSourceReference SourceReference { get; set; }

        /// <summary>
        /// Both time markers are optional; when null XmlSerializer writes no element for them.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        public TimeOffsetInfo OriginTime { get; set; }

        [DataMember]
        [DefaultValue(null)]
        public TimeOffsetInfo EndTime { get; set; }
    }
}
