/*
 * A layout bundles a name, the sources it draws from, per-category series settings, presentation
 * settings and graph settings, and is stored as one Layout entry in RealTimePresentationLayouts.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    /// <summary>
    /// Configures s visualization layout for a realtme data presentation.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimePresentationLayout
    {
        public RealTimePresentationLayout()
        {
            // XmlSerializer leaves out a value equal to its DefaultValue and does not assign
            // missing elements, so a layout saved with SourcesExpanded true carries no element and
            // gets true back only from this constructor.
            this.SourcesExpanded = true;
        }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public Boolean SourcesExpanded { get; set; }

        [DataMember]
        public Boolean SettingsExpanded { get; set; }

        /// <summary>
        /// Written as a Sources wrapper element holding one Source element per item.
        /// </summary>
        [XmlArrayItem("Source")]
        [DataMember]
        public RealTimeSourceItem[] Sources { get; set; }

        [DataMember]
        [XmlArrayItem("Category")]
        public RealTimeSeriesCategorySettings[] Categories { get; set; }

        [DataMember]
        public RealTimePresentationSettings Settings { get; set; }

        [DataMember]
        public RealTimeGraphSettings GraphSettings { get; set; }
    }
}
