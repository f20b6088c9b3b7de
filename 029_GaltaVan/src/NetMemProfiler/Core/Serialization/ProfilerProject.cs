using GaltaVan.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization.RealTime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    /// <summary>
    /// Start settings for a profiled process, written by both XmlSerializer and the data contract
    /// serializer. Members whose DefaultValue matches their value are omitted, so changing a
    /// DefaultValue changes how old files read back.
    /// </summary>
    [Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    [DataContract(Namespace = ProfilerProject.Namespace), KnownType(typeof(AzureComputeEmulatorStartInfo))]
    public class ProfileProcessStartInfo
    {
        /// <summary>
        /// The name of the site. Only valid for IIS Express and IIS processes.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string Site;

        /// <summary>
        /// Get or set what app pool the user has selected.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(AllowedProcess.FirstManaged)]
        public AllowedProcess AllowedProcesses;

        /// <summary>
        /// The name of the app pool (or comma-serparated list of app pools) from which managed processes are allowed. Applicable to IIS and IIS Express Controllers.
        /// If multiple app pool names is specified, they are separated with a comma (e.g. "appPool1,appPool2")
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string AllowedAppPoolNames;

        /// <summary>
        /// The name of the app pool to profile if the process type is IIS Express.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string IISExpressAppPool;

        /// <summary>
        /// The full path to the applicationhost.config file if the process type is IIS Express. 
        /// If this propery is an empty or null string the applicationhost.config file in the user's documents folder is used.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string IISExpressConfig;

        /// <summary>
        /// Determines whether the WOW64 implementation or native x64 implementation will be profiled. 
        /// Only applicable for 64-bit operating systems.
        /// A value of null indicates that the process is 64-bit, but that there's no preference regarding the process architecture.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        public bool? RunAs64Bit;

        /// <summary>
        /// Determines if the process should run in isolation, i.e. be prevented from invoking any methods. 
        /// Since all exported methods in .NET must be wrapped in an unsafe (or generic) method to get a function pointer 
        /// there should be no other managed code for the profiler to run as long as the target process does not use any
        /// external managed libraries.
        /// This option currently only applies for Native controllers.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(false)]
        public bool RunInIsolation;

        [DataMember(EmitDefaultValue = false), DefaultValue(UnitTestFramework.VsTest)]
        public UnitTestFramework TestFramework;

		/// <summary>
		/// Determines if the profiler should return the actual process exit codes as the profiler exit code, or 0 on success and 1 on failure.
		/// This property is EXPERIMENTAL and should not be used!
		/// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(false)]
        public bool PassThroughExitCode;

        [DataMember]
        public ProfilingType ProfilingType { get; set; }

        /// <summary>
        /// Returning false keeps XmlSerializer from ever writing ProgramPath, so it never appears
        /// in XML output; the data contract serializer ignores this method and still writes it when
        /// non-empty.
        /// </summary>
        public bool ShouldSerializeProgramPath()
        {
            return false;
        }

        /// <summary>
        /// Initialized to an empty string so a default-constructed instance matches
        /// DefaultValue("") and is omitted rather than written as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string ProgramPath { get; set; } = "";

        /// <summary>
        /// The executable or direct URL(request URL or file name) to load into the profiler, including any path information. 
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string Program { get; set; }

        /// <summary>
        /// The path to Visual Studio or other library which should be pre-loaded before the profiled application is
        /// loaded.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string ToolPath { get; set; } = "";

        /// <summary>
        /// The command line arguments to the profiled application.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string ProgramArguments { get; set; }

        /// <summary>
        /// The working directory for the profiled application.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// The name of a service to profile. Only valid if ProfilingType.Service is specified.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string ServiceName { get; set; }

        /// <summary>
        /// The process ID of the process to profile.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(0)]
        public int ProcessId { get; set; }

        /// <summary>
        /// The port on which to look for the web project to load. Only applicable to Web Development Server or IIS Express projects.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(0)]
        public int WebPort { get; set; }

        /// <summary>
        /// The type of web development to profile. This property should only be specified if the ProfilingType is a web development project and it cannot
        /// be determined automatically from the Program/RequestUrl property.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        [XmlElement(IsNullable = true)]
        public WebDevVersion? WebDevVersion { get; set; }

        /// <summary>
        /// WebDevVersion is nullable and marked IsNullable, so without this method XmlSerializer
        /// would write an xsi:nil element when no version is set.
        /// </summary>
        public bool ShouldSerializeWebDevVersion()
        {
            return this.WebDevVersion != null;
        }

        /// <summary>
        /// The virtual path for developer web servers like IIS Express, or the path extenstion for local IIS.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string VirtualPath { get; set; }

        /// <summary>
        /// The complete URL to load into a profiled application.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string RequestUrl { get; set; }

        /// <summary>
        /// Determines what to do if a process is not found to profile while this profiling configuration is active.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(ProfilerConnectAction.None)]
        public ProfilerConnectAction ConnectAction { get; set; }

        /// <summary>
        /// Should only contain data for Native profiling types.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        [XmlElement(IsNullable = false)]
        public ConnectStartInfo ConnectStartInfo { get; set; }

        /// <summary>
        /// This property is only available in Visual Studio Profiler.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string WinStorePackageId { get; set; }

        /// <summary>
        /// This property is only available in Visual Studio Profiler.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string WinStoreAppUserModelId { get; set; }

        /// <summary>
        /// The name of the process to profile. This property is deprecated and should be ignored.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string ProcessName { get; set; }

		/// <summary>
		/// UsingAPI matches DefaultValue only if it is the enum's zero value; otherwise a fresh
		/// instance writes it out.
		/// </summary>
		[DataMember(EmitDefaultValue = false), DefaultValue(AttachType.UsingAPI)]
		public AttachType AttachType {get;set;}

        [DataMember(EmitDefaultValue = false), DefaultValue(false)]
        public bool UseDumpFile { get; set; }

		[DataMember(EmitDefaultValue = false), DefaultValue("")]
		public string AttachRuntimeVersion { get; set; }

		/// <summary>
		/// DefaultValue("") on a class-typed property never equals an instance, so XmlSerializer
		/// writes the filter whenever it is non-null.
		/// </summary>
		[DataMember(EmitDefaultValue = false), DefaultValue("")]
		public ProcessFilter ProcessFilter { get; set; }

		public ProfileProcessStartInfo()
        {
        }
        
        /// <summary>
        /// ProgramPath is filled only for the file-based types and ServiceName only for Service;
        /// every other type ignores name. A null name becomes an empty string.
        /// </summary>
        public ProfileProcessStartInfo( ProfilingType profilingType, string name )
        {
            this.ProfilingType = profilingType;

            switch( profilingType )
            {
                case ProfilingType.Application:
                case ProfilingType.WebDevServer:
                case ProfilingType.WpfBrowserApplication:
				case ProfilingType.Silverlight:
				case ProfilingType.WinStoreApp:
				case ProfilingType.MemoryDumpImport:
				case ProfilingType.UnitTest:
					this.ProgramPath = name ?? String.Empty;
                    break;

                case ProfilingType.Service:
                    this.ServiceName = name ?? String.Empty;
                    break;
            }

            // IIS, IIS Express and the Azure emulator allow all processes; every other type keeps
            // the default FirstManaged.
            switch( this.ProfilingType )
            {
                case ProfilingType.IIS:
                case ProfilingType.IISExpress:
                    this.AllowedProcesses = AllowedProcess.All;
                    break;
                case ProfilingType.AzureComputeEmulator:
                    this.AllowedProcesses = AllowedProcess.All;
                    break;
            }

        }

        /// <summary>
        /// Determines whether or not .NET Core is assumed to be used for the specific non-.NET Framework profiling types.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        public bool? IsDotNetCore { get; set; }

        [DataMember(EmitDefaultValue = false), DefaultValue(SilverlightStartType.ApplicationPackage)]
        public SilverlightStartType SilverlightStartType { get; set; }

        /// <summary>
        /// XmlSerializer writes IsDotNetCore only when it has a value, so null means no preference
        /// rather than false.
        /// </summary>
        public bool ShouldSerializeIsDotNetCore()
        {
            return this.IsDotNetCore != null;
        }

        /// <summary>
        /// Same rule as IsDotNetCore: a null RunAs64Bit is left out, so a missing element reads
        /// back as null.
        /// </summary>
        public bool ShouldSerializeRunAs64Bit()
        {
            return this.RunAs64Bit.HasValue;
        }
    }

    [Serializable]
    [XmlType(Namespace = ProfilerProject.Namespace), DataContract(Namespace = ProfilerProject.Namespace)]
	public class ProcessFilter
	{
		[DataMember]
		public String[] ProcessNames { get; set; }

		[DataMember]
		public ProcessFilterType FilterType { get; set; }
	}

    [Serializable]
    [XmlType(Namespace = ProfilerProject.Namespace), DataContract(Namespace = ProfilerProject.Namespace)]
    public class ConnectStartInfo
    {
        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string FileName { get; set; }

        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string Arguments { get; set; }

        [DataMember(EmitDefaultValue = false), DefaultValue("")]
        public string WorkingDirectory { get; set; }

        [DataMember(EmitDefaultValue = false), DefaultValue(false)]
        public bool UseShellExecute { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = ProfilerProject.Namespace)]
    [XmlType(Namespace = ProfilerProject.Namespace)]
    [XmlRoot(Namespace = ProfilerProject.Namespace, IsNullable = false)]
    public partial class ProfilerProject
    {
        public const string Namespace = "http://schemas.memprofiler.example/memprofiler";

        [DataMember]
        public RemoteAgentConnectionInfo ConnectionInfo { get; set; }

        [XmlElement(IsNullable = false)]
        [DataMember]
        public ProfileProcessStartInfo StartInfo { get; set; }

        [XmlElement(IsNullable = false)]
        [DataMember]
        public SessionSettings SessionSettings { get; set; }

		[DataMember]
        public InstanceDataCollectionRulesCollection InstanceDataCollectionRules { get; set; }

        [DataMember]
        public SessionFileHeader[] SessionFileHeaders { get; set; }
        
        [DataMember]
		public IgnoredIssuesCollection IgnoredIssues { get; set; }

        [DataMember]
		public FilterDefinitions FilterDefinitions { get; set; }

        [DataMember]
		public RealTimePresentationLayouts RealTimeLayouts { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = ProfilerProject.Namespace)]
	[XmlType(Namespace = ProfilerProject.Namespace)]
	public class InstanceDataCollectionRulesCollection
    {
        [DataMember]
        public bool CollectInstanceData { get; set; }

        /// <summary>
        /// The rules are written as repeated InstanceDataCollectionRule elements directly under
        /// this element, with no wrapper array element.
        /// </summary>
        [DataMember]
        [XmlElement("InstanceDataCollectionRule")]
        public InstanceDataCollectionRule[] InstanceDataCollectionRules;
    }

    [Serializable]
    [DataContract(Namespace = ProfilerProject.Namespace)]
    public class InstanceDataCollectionRule
    {
        /// <summary>
        /// What data should be collected for the specified types
        /// </summary>
        [DataMember]
        public InstanceDataCollection DataCollection { get; set; }

        /// <summary>
        /// Size has no documented unit or range here; any meaning comes from the code that applies
        /// the rule.
        /// </summary>
        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public DataCollectionType[] DataCollectionTypes { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = ProfilerProject.Namespace)]
    public class DataCollectionType
    {
        [DataMember]
        public CollectionClassType Kind { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IncludeSubTypes { get; set; }
    }

    /// <summary>
    /// Filters are stored untyped, so reading and writing go through custom IXmlSerializable code
    /// instead of attribute-driven serialization.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = ProfilerProject.Namespace, IsNullable = false)]
    public class FilterDefinitions : IXmlSerializable
    {
        private object[] m_filters;

        public object[] Filters
        {
            get { return m_filters; }
            set { m_filters = value; }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on a FilterDefinitions element and throws XmlException otherwise.
        /// Each child element becomes one filter through ReadObject, in document order.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // ReadObject finds a filter's class by its element name, which the filter definitions'
            // static constructor registers; a run that reads a file before it made a filter must run it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition).TypeHandle);
            using (var hr = new GaltaVan.Serialization.HierarchicalReader(reader))
            {
                var filters = new List<object>();

                if (hr.IsStartElement("FilterDefinitions"))
                {
                    // Read before ReadStartElement, because afterwards the reader has moved past
                    // the element and its empty state is gone.
                    var isEmptyElement = hr.IsEmptyElement;

                    hr.ReadStartElement();

                    // An empty element has no end tag, so the end element is read only when
                    // children may follow.
                    if (!isEmptyElement)
                    {
                        while (hr.IsStartElement())
                        {
                            object filter = hr.ReadObject();
                            filters.Add(filter);
                        }

                        // Read end element
                        reader.ReadEndElement();
                    }
                }
                else
                {
                    throw new XmlException("FilterDefinitions element expected");
                }

                // Filters always ends up as an array, empty for an empty element, never null after
                // a successful read.
                this.m_filters = filters.ToArray();
            }
        }

        /// <summary>
        /// Writes only filters that implement IXmlSerializable and silently drops others, so such
        /// filters are lost on save. Element names come from SerializationTypeMapper, which
        /// ReadObject has to map back.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (this.m_filters != null)
            {
                foreach (var f in this.m_filters)
                {
                    var ix = f as System.Xml.Serialization.IXmlSerializable ;
                    if (ix != null)
                    {
                        writer.WriteStartElement(SerializationTypeMapper.GetSerializationName(ix));
                        ix.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
            }
        }
    }

    

    /// <summary>
    /// The KnownType lets the data contract serializer accept
    /// DirectRemoteProfilingConnectionSettings in Settings; the XmlInclude on the base class covers
    /// XmlSerializer.
    /// </summary>
    [Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    [DataContract(Namespace = ProfilerProject.Namespace), KnownType(typeof(DirectRemoteProfilingConnectionSettings))]
	public class RemoteAgentConnectionInfo
	{
		[DataMember]
		public string ConnectionName {get;set;}
		[DataMember]
		public string ConnectionType {get;set;}

		[DataMember]
		public RemoteProfilingConnectionSettings Settings {get;set;}

		[DataMember]
		public string AgentId { get;set;}
		[DataMember]
		public string AgentName {get;set;}
	}

	/// <summary>
	/// Empty base for connection settings; every new subtype needs an XmlInclude here and a
	/// KnownType on RemoteAgentConnectionInfo.
	/// </summary>
	[Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    [XmlInclude(typeof(DirectRemoteProfilingConnectionSettings))]
    [DataContract(Namespace = ProfilerProject.Namespace)]
	public class RemoteProfilingConnectionSettings
	{
	}

	[Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    [DataContract(Namespace = ProfilerProject.Namespace)]
    public class DirectRemoteProfilingConnectionSettings : RemoteProfilingConnectionSettings
	{
		[DataMember]
		public string ServerName {get;set;}
		[DataMember]
		public int ServerPort {get;set;}
	}

    /// <summary>
    /// Start information for profiling an Azure Compute Emulator project.
    /// </summary>
    public class AzureComputeEmulatorStartInfo : ProfileProcessStartInfo
    { 
        public string ProjectFolder { get; set; }
        public string ProjectOutputPath { get; set; }
        public string ProjectName { get; set; }
        public string ServiceConfiguration { get; set; }
        public string Configuration {get;set;}
        public string Platform {get;set;}
        public bool UseFullEmulator {get;set;}
        public bool UseIisExpress {get;set;}
        public bool StartStorageEmulator {get;set;}

        public AzureComputeEmulatorStartInfo()
        {

        }

        /// <summary>
        /// The base constructor does not store name for AzureComputeEmulator, so ProgramPath is set
        /// here to the solution path, not the project name.
        /// </summary>
        public AzureComputeEmulatorStartInfo(string solutionPath, string projectFolder, string projectName, string projectOutputPath) 
            : base(ProfilingType.AzureComputeEmulator, projectName)
        {
            this.ProgramPath = solutionPath;
            this.ProjectName = projectName;
            this.ProjectFolder = projectFolder;
            this.ProjectOutputPath = projectOutputPath;
        }
    }
}
