/*
 * Header record of a saved session file, written both as XML and as a data contract using public
 * fields. It keeps session identity, file and project paths, version data, snapshot and process
 * headers, and the tracking options that were enabled. Several members carry both DefaultValue and
 * EmitDefaultValue=false, so default values are left out under both serializers.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable]
    [XmlRoot(Namespace="http://schemas.example/memprofiler", IsNullable=false)]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class SessionFileHeader
    {
        [DataMember]
        [DefaultValue(null)]
        public String SessionId;

        [DataMember]
        public String Version;

        [DataMember]
        public Int32 InternalVersion;

        /// <summary>
        /// Left out under both serializers when 0, so an older header with no such member reads
        /// back as 0.
        /// </summary>
        [DefaultValue(0)]
        [DataMember(EmitDefaultValue = false)]
        public Int32 OriginalInternalVersion;

        /// <summary>
        /// The DataContract side omits a null array entirely, while XmlArray(IsNullable=true) lets
        /// XmlSerializer represent it as a nil element.
        /// </summary>
        [XmlArray(IsNullable = true)]
        [DefaultValue(null)]
        [DataMember(EmitDefaultValue = false)]
        public StreamVersion[] StreamVersions;

        [DataMember]
        public String AbsolutePath;

        [DataMember]
        public String RelativePath;

        /// <summary>
        /// Both header arrays are omitted from the data contract when null and are read back as
        /// null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(null)]
        public SnapshotHeader[] SnapshotHeaders;

        [DefaultValue(null)]
        [DataMember(EmitDefaultValue=false)]
        public ProcessHeader[] ProcessHeaders;

        [DataMember]
        public Boolean DisposeTrackerEnabled;

        [DataMember]
        public Boolean CollectRealTime;

        [DataMember]
        public Boolean TrackHeapUtilization;

        /// <summary>
        /// These three flags are left out of XML when false but are always written to the data
        /// contract.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        public Boolean ResourceTrackerEnabled;

        [DataMember]
        [DefaultValue(false)]
        public Boolean IsAttached;

        [DefaultValue(false)]
        [DataMember]
        public Boolean Is64Bit;

        [DataMember]
        public AppDomainThreadTracking AppDomainThreadTracking;

        [DataMember]
        public InstanceTracking InstanceTracking;

        [DataMember]
        public Boolean CallStacksEnabled;

        /// <summary>
        /// Left out under both serializers when false, as Flags is when 0 and SessionStartTime when
        /// null.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [DefaultValue(false)]
        public Boolean HasInstanceAddress;

        [DataMember]
        public String AbsoluteProjectPath;

        [DataMember]
        public String RelativeProjectPath;

        [DataMember(EmitDefaultValue=false)]
        [DefaultValue(0)]
        public Int32 Flags;

        [DefaultValue(null)]
        [DataMember(EmitDefaultValue=false)]
        public String SessionStartTime;
    }
}
