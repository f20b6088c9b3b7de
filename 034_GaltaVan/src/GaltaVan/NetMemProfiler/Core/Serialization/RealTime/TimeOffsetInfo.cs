/*
 * Marks a point in time as a category and a text, each paired with an integer index, for use as a
 * source's origin or end time.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class TimeOffsetInfo
    {
        public TimeOffsetInfo()
        {
        }

        [DataMember]
        public String Category { get; set; }

        [DataMember]
        public String Text { get; set; }

        [DataMember]
        public Int32 TextIndex { get; set; }

        [DataMember]
        public Int32 CategoryIndex { get; set; }
    }
}
