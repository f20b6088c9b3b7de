/*
 * XML-only record of the options a profiling session ran with: tracking flags, bitness, the
 * instance tracking mode and project paths. Members equal to their DefaultValue are not written,
 * so a typical file lists only the options that differ.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.example/memprofiler")]
    public class SessionProperties
    {
        public SessionProperties()
        {
        }

        [DefaultValue(false)]
        public Boolean DisposeTrackerEnabled { get; set; }

        [DefaultValue(false)]
        public Boolean RealTimeCollected { get; set; }

        [DefaultValue(false)]
        public Boolean HeapUtilizationTrackerEnabled { get; set; }

        [DefaultValue(false)]
        public Boolean ResourceTrackerEnabled { get; set; }

        [DefaultValue(false)]
        public Boolean AppDomainsTracked { get; set; }

        [DefaultValue(false)]
        public Boolean ThreadsTracked { get; set; }

        [DefaultValue(false)]
        public Boolean IsAttached { get; set; }

        [DefaultValue(false)]
        public Boolean Is64Bit { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at the enum's zero value and is written
        /// whenever it differs from Full.
        /// </summary>
        [DefaultValue(InstanceTracking.Full)]
        public InstanceTracking InstanceTracking { get; set; }

        [DefaultValue(false)]
        public Boolean CallStacksEnabled { get; set; }

        /// <summary>
        /// An empty path equals the default and is not written, so it reads back as null because
        /// nothing assigns it.
        /// </summary>
        [DefaultValue("")]
        public String AbsoluteProjectPath { get; set; }

        [DefaultValue("")]
        public String RelativeProjectPath { get; set; }
    }
}
