/*
 * These classes hold no logic. They define the persisted shape of a profiler project for two
 * serializers: XmlSerializer reads the Xml* and DefaultValue attributes, and
 * DataContractSerializer reads the DataContract, DataMember and KnownType attributes.
 * ProfilerProject is the root and aggregates connection, start, session, ignored-issue, filter and
 * layout data. The IssueCriteria subclasses describe issues by types, call stacks, instance ids or
 * root paths, and IgnoreRootPath selects a Root subclass whose runtime type decides its XML
 * element name. Every class keeps a public parameterless constructor because XmlSerializer cannot
 * create instances without one.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    /// <summary>
    /// Matches issues by type names combined with named call stacks; unlike TypesIssueCriteria it
    /// has no IncludeDerived switch but adds IncludeChildAllocations.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "TypesAndCallStacksIssueCriteria", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class TypesAndCallStacksIssueCriteria : IssueCriteria
    {
        public TypesAndCallStacksIssueCriteria()
        {
        }

        /// <summary>
        /// Written as a wrapper element named after the property with one child per entry, for
        /// example &lt;Types&gt;&lt;Type&gt;System.String&lt;/Type&gt;&lt;/Types&gt;.
        /// </summary>
        [XmlArrayItem(ElementName = "Type")]
        public string[] Types
        {
            get;
            set;
        }

        [XmlArrayItem(ElementName = "CallStack")]
        public NamedCallStack[] CallStacks
        {
            get;
            set;
        }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer omits the element when the value is false; a
        /// missing element leaves the property at false on reading.
        /// </summary>
        [DefaultValue(false)]
        public bool IncludeAllInstantiations
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool IncludeChildAllocations { get; set; }
    }

    [Serializable]
    [XmlType(TypeName = "InstanceIssueCriteria", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class InstanceIssueCriteria : IssueCriteria
    {
        public InstanceIssueCriteria()
        { }

        /// <summary>
        /// Ids are unsigned 32-bit values, each written as its own Id item inside the InstanceIds
        /// wrapper.
        /// </summary>
        [XmlArrayItem(ElementName = "Id")]
        public UInt32[] InstanceIds { get; set; }
    }

    [Serializable]
    [XmlType(TypeName = "CallStacksIssueCriteria", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class CallStacksIssueCriteria : IssueCriteria
    {
        public CallStacksIssueCriteria()
        {
        }

        /// <summary>
        /// IsNullable = false means no xsi:nil marker is written for null items in the CallStack
        /// list.
        /// </summary>
        [XmlArrayItem("CallStack", IsNullable = false)]
        public NamedCallStack[] CallStacks { get; set; }

        [DefaultValue(false)]
        public bool IncludeAllInstantiations
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool IncludeChildAllocations { get; set; }
    }

    [Serializable]
    [XmlType(TypeName = "TypesIssueCriteria", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class TypesIssueCriteria : IssueCriteria
    {
        public TypesIssueCriteria()
        {
        }

        [XmlArrayItem(ElementName = "Type")]
        public string[] Types
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool IncludeAllInstantiations
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool IncludeDerived
        {
            get;
            set;
        }
    }

    [Serializable]
    [XmlType(TypeName = "RootPathsIssueCriteria", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class RootPathsIssueCriteria : IssueCriteria
    {
        public RootPathsIssueCriteria()
        {
        }
        /// <summary>
        /// Each ignored path is written as a RootPath item carrying its own entry chain and root.
        /// </summary>
        [XmlArrayItem(ElementName = "RootPath")]
        public IgnoreRootPath[] RootPaths
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool IncludeAllInstantiations { get; set; }
    }

    [Serializable]
    [XmlType(TypeName = "IgnoreRootPath", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class IgnoreRootPath
    {
        public IgnoreRootPath()
        {
        }
        /// <summary>
        /// A plain XmlElement on an array drops the wrapper element, so the entries appear as
        /// repeated Entry elements directly inside the IgnoreRootPath element.
        /// </summary>
        [XmlElement("Entry")]
        public IgnoreRootPathEntry[] Entries
        {
            get;
            set;
        }

        /// <summary>
        /// The element name is picked from the runtime type of the value, so a StaticFieldRoot is
        /// written as &lt;StaticField&gt; and read back as a StaticFieldRoot; five subclasses are
        /// mapped.
        /// </summary>
        [XmlElement("Finalizer", typeof(FinalizerRoot))]
        [XmlElement("OtherRoot", typeof(OtherRoot))]
        [XmlElement("GCHandle", typeof(GCHandleRoot))]
        [XmlElement("Method", typeof(MethodRoot))]
        [XmlElement("StaticField", typeof(StaticFieldRoot))]
        public Root Root
        {
            get;
            set;
        }        
    }
    public class Root
    {
        /// <summary>
        /// Written as an attribute on whichever root element is chosen, for example &lt;GCHandle
        /// Flags="0" /&gt;.
        /// </summary>
        [XmlAttribute]
        public int Flags;
    }

    [Serializable]
    [XmlType(TypeName = "IgnoreRootPathEntry", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class IgnoreRootPathEntry
    {
        public IgnoreRootPathEntry()
        {
        }

        public string Type
        {
            get;
            set;
        }
        /// <summary>
        /// Field names are wrapped, as in
        /// &lt;Fields&gt;&lt;Field&gt;name&lt;/Field&gt;&lt;/Fields&gt;, unlike the unwrapped Entry
        /// list above.
        /// </summary>
        [XmlArrayItem("Field")]
        public string[] Fields
        {
            get;
            set;
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.memprofiler.example/memprofiler", TypeName = "GCHandle")]
    public class GCHandleRoot : Root
    {
        public GCHandleRoot() { }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.memprofiler.example/memprofiler", TypeName = "Finalizer")]
    public class FinalizerRoot : Root
    {
        public FinalizerRoot()
        {
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.memprofiler.example/memprofiler", TypeName = "OtherRoot")]
    public class OtherRoot : Root
    {
        public OtherRoot() { }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.memprofiler.example/memprofiler", TypeName = "StaticField")]
    public class StaticFieldRoot : Root
    {
        public StaticFieldRoot()
        {
        }

        /// <summary>
        /// The static field root names its location by a type string plus a field string; both are
        /// serialized as child elements.
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        public string Field
        {
            get;
            set;
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://schemas.memprofiler.example/memprofiler", TypeName = "Method")]
    public class MethodRoot : Root
    {
        public MethodRoot()
        {
        }

        public string Method
        {
            get;
            set;
        }
    }

    [Serializable]
    [XmlType(TypeName = "ProcessHeader", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public sealed class ProcessHeader
    {
        /// <summary>
        /// Public fields are serialized as child elements in declaration order, so reordering them
        /// changes the XML layout.
        /// </summary>
        public int ProcessNo;

        public bool Is64Bit;

        public bool ResourceTrackerEnabled;

        public bool IsDotNet;

        public string MachineName;

        public int Pid;

        public string ProcessName;

        public string ProcessPath;

        [DefaultValue(false)]
        public bool IsPrimaryProcess;

        /// <summary>
        /// The start time is stored as a string, and the element is omitted when it is null.
        /// </summary>
        [DefaultValue(null)]
        public string ProcessStartTime;

        public ProfilingType ProfilingType;

        /// <summary>
        /// A null IsAttached matches the DefaultValue and is not written, so it stays null when
        /// read back.
        /// </summary>
        [DefaultValue(null)]
        public Boolean? IsAttached;

        /// <summary>
        /// An exit code of 0 is not written; a missing element reads back as 0.
        /// </summary>
        [DefaultValue(0)]
        public int ExitCode;

        /// <summary>
        /// Without a DefaultValue, a null nullable int is written as an element marked xsi:nil
        /// rather than being omitted.
        /// </summary>
        public Int32? AvailableRealTimeData;
    }

    [Serializable]
    [XmlType(TypeName = "ProcessInfo", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public sealed class ProcessInfo
    {
        public int Pid;
        public string MachineName;
        public String ProcessPath;
        public String ProcessName;
        public bool Is64Bit;
        public bool IsDotNet;
    }

    /// <summary>
    /// Carries both XML and data contract attributes, so it can travel through either serializer
    /// with the same member names.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "ProcessFilter", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class ProcessFilter
    {
        public ProcessFilter()
        {
        }

        [DataMember]
        public String[] ProcessNames { get; set; }

        [DataMember]
        public ProcessFilterType FilterType { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "ConnectStartInfo", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class ConnectStartInfo
    {
        public ConnectStartInfo()
        {

        }

        /// <summary>
        /// The two serializers skip different values: EmitDefaultValue = false makes
        /// DataContractSerializer skip only null, while DefaultValue("") makes XmlSerializer skip
        /// an empty string. An empty FileName is therefore omitted in XML but written in a data
        /// contract.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue("")]
        public String FileName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [DefaultValue("")]
        public String Arguments { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [DefaultValue("")]
        public String WorkingDirectory { get; set; }

        /// <summary>
        /// False matches both defaults, so neither serializer writes UseShellExecute unless it is
        /// true.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(false)]
        public Boolean UseShellExecute { get; set; }
    }

    /// <summary>
    /// Serializable/deserializable class with information for an attempted profiled process.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://schemas.memprofiler.example/memprofiler", IsNullable = false)]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "ProfilerProject", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class ProfilerProject
    {
        /// <summary>
        /// XmlRoot makes this the document element, named ProfilerProject in the schema namespace;
        /// IsNullable = false means a null root is never written as an xsi:nil element.
        /// </summary>
        public ProfilerProject()
        { }

        [DataMember]
        public RemoteAgentConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// With IsNullable = false, a null StartInfo is left out instead of being written as an
        /// xsi:nil element; the same holds for SessionSettings below.
        /// </summary>
        [XmlElement(IsNullable = false)]
        [DataMember]
        public ProfileProcessStartInfo StartInfo { get; set; }

        [XmlElement(IsNullable = false)]
        [DataMember]
        public SessionSettings SessionSettings { get; set; }

        [DataMember]
        public InstanceDataCollectionRulesCollection InstanceDataCollectionRules { get; set; }

        /// <summary>
        /// Every header in the array is serialized; a null array and an empty array produce
        /// different output under the data contract serializer.
        /// </summary>
        [DataMember]
        public SessionFileHeader[] SessionFileHeaders { get; set; }

        [DataMember]
        public IgnoredIssuesCollection IgnoredIssues { get; set; }

        [DataMember]
        public FilterDefinitions FilterDefinitions { get; set; }

        [DataMember]
        public RealTimePresentationLayouts RealTimeLayouts { get; set; }
    }

    /// <summary>
    /// Serializable rule for data collection made when an instance matches the criteria
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class InstanceDataCollectionRule
    {
        /// <summary>
        /// A rule pairs an InstanceDataCollection setting and a size with the list of collection
        /// types it applies to; only data contract attributes are declared here.
        /// </summary>
        public InstanceDataCollectionRule() { }

        [DataMember]
        public InstanceDataCollection DataCollection { get; set; }

        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public DataCollectionType[] DataCollectionTypes { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class DataCollectionType
    {
        public DataCollectionType() { }

        [DataMember]
        public CollectionClassType Kind { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Each entry names one class kind and name, and this flag records whether subtypes of that
        /// name count as matches too.
        /// </summary>
        [DataMember]
        public bool IncludeSubTypes { get; set; }
    }

    /// <summary>
    /// KnownType lets DataContractSerializer accept a DirectRemoteProfilingConnectionSettings in
    /// Settings, which is declared as the base type; without it, serializing that subclass fails.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "RemoteAgentConnectionInfo", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [KnownType(typeof(DirectRemoteProfilingConnectionSettings))]
    public class RemoteAgentConnectionInfo
    {
        public RemoteAgentConnectionInfo() { }

        [DataMember]
        public String ConnectionName { get; set; }

        [DataMember]
        public String ConnectionType { get; set; }

        /// <summary>
        /// The declared type is the base class, so the concrete settings type is recorded in the
        /// output: xsi:type in XML and the data contract type name otherwise.
        /// </summary>
        [DataMember]
        public RemoteProfilingConnectionSettings Settings { get; set; }

        [DataMember]
        public string AgentId { get; set; }

        [DataMember]
        public string AgentName { get; set; }
    }

    /// <summary>
    /// XmlInclude does for XmlSerializer what KnownType does above; the two attributes are needed
    /// together because each serializer only reads its own.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "RemoteProfilingConnectionSettings", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlInclude(typeof(DirectRemoteProfilingConnectionSettings))]
    public class RemoteProfilingConnectionSettings
    {
        public RemoteProfilingConnectionSettings()
        { }
    }

    [Serializable]
    [DataContract(Namespace = "http://schemas.memprofiler.example/memprofiler")]
    [XmlType(TypeName = "DirectRemoteProfilingConnectionSettings", Namespace = "http://schemas.memprofiler.example/memprofiler")]
    public class DirectRemoteProfilingConnectionSettings : RemoteProfilingConnectionSettings
    {
        public DirectRemoteProfilingConnectionSettings()
        { }

        /// <summary>
        /// Host name and port are stored as given, with no checks on format or port range.
        /// </summary>
        [DataMember]
        public String ServerName { get; set; }

        [DataMember]
        public int ServerPort { get; set; }
    }
}
