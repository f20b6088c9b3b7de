/*
 * Presentation options for real-time data: optional accumulation settings and a flag for using end
 * times.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime
{
    /// <summary>
    /// Specifies the settings for the realtime data presentation.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class RealTimePresentationSettings
    {
        public RealTimePresentationSettings()
        {
        }

        /// <summary>
        /// With DefaultValue(null), XmlSerializer writes no element when accumulation is unset, and
        /// a missing element leaves it null on reading.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        public AccumulationSettings AccumulationSettings { get; set; }

        [DataMember]
        public Boolean UseEndTimes { get; set; }
    }
}
