/*
 * Saved state of one series category in a layout: the factory and key that identify it, a display
 * name, whether it is expanded, and its series and group items.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimeSeriesCategorySettings
    {
        public RealTimeSeriesCategorySettings()
        {
        }

        [DataMember]
        public String FactoryId { get; set; }

        [DataMember]
        public String CategoryKey { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Boolean IsExpanded { get; set; }

        /// <summary>
        /// Inside an Items wrapper, each entry becomes a Series or Group element according to its
        /// runtime type, and on reading that element name picks the type created.
        /// </summary>
        [DataMember]
        [XmlArrayItem("Series", typeof(RealTimeSeriesSettings))]
        [XmlArrayItem("Group", typeof(RealTimeGroupSettings))]
        public RealTimeItemSettings[] Items { get; set; }
    }
}
