/*
 * Root of the saved real-time layouts document: every stored layout plus the name of the one
 * currently selected.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    /// <summary>
    /// Represent the available layout for the realt-time presentation window.
    /// </summary>
    [Serializable]
    [XmlRoot("RealTimeLayouts", Namespace="http://schemas.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimePresentationLayouts
    {
        public RealTimePresentationLayouts()
        {
        }

        /// <summary>
        /// Holds a string only; nothing here checks that it matches a Name in Layouts.
        /// </summary>
        [DataMember]
        public String SelectedLayout { get; set; }

        /// <summary>
        /// Written as a Layouts wrapper holding one Layout element per entry.
        /// </summary>
        [XmlArrayItem(ElementName = "Layout")]
        [DataMember]
        public RealTimePresentationLayout[] Layouts { get; set; }
    }


}
