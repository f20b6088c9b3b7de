/*
 * Describes how to start or attach to a process for profiling, and is serializable by both
 * XmlSerializer and the DataContract serializer. KnownType entries let
 * VsProjectProfileProcessStartInfo and AzureComputeEmulatorStartInfo round-trip through this base
 * type. The typed constructor stores name in ProgramPath or ServiceName depending on the profiling
 * type, and sets AllowedProcesses to All for IIS, IIS Express and the Azure emulator. DefaultValue
 * lets XmlSerializer skip members equal to their defaults, EmitDefaultValue false makes the
 * DataContract serializer skip null, zero and false, and ShouldSerialize methods control a few
 * members individually.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
	[Serializable]
	[XmlType( Namespace="http://schemas.profiler.example/memprofiler" )]
    [DataContract( Namespace="http://schemas.profiler.example/memprofiler" )]
    [KnownType( typeof( VsProjectProfileProcessStartInfo ) )]
	[KnownType( typeof( AzureComputeEmulatorStartInfo ) )]
	public class ProfileProcessStartInfo
	{
		/// <summary>
		/// Used by the serializers; ProfilingType stays at the enum's zero value, ProgramPath and
		/// ToolPath start as "", and every other member keeps its type default.
		/// </summary>
		public ProfileProcessStartInfo()
        {
        }

        public ProfileProcessStartInfo(ProfilingType profilingType, string name)
        {
            this.ProfilingType = profilingType;

            // Application-like types store name as ProgramPath and Service stores it as
            // ServiceName, with null becoming "". Any other type, such as IIS or
            // VisualStudioProject, stores name nowhere.
            switch (profilingType )
            {
                case ProfilingType.Application:
                case ProfilingType.WebDevServer:
                case ProfilingType.WpfBrowserApplication:
                case ProfilingType.Silverlight:
                case ProfilingType.WinStoreApp:
                case ProfilingType.MemoryDumpImport:
                case ProfilingType.UnitTest:
                    this.ProgramPath = name ?? string.Empty;
                    break;
                case ProfilingType.Service:
                    this.ServiceName = name ?? string.Empty;
                    break;
            }

            // Runs independently of the first switch: for these host types every process is
            // profiled, so AllowedProcesses is set to All.
            switch (this.ProfilingType)
            {
                case ProfilingType.IIS:
                case ProfilingType.IISExpress:
                case ProfilingType.AzureComputeEmulator:
                    this.AllowedProcesses = AllowedProcess.All;
					break;
            }
        }

        [DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string Site;

		/// <summary>
		/// XmlSerializer finds this method by naming convention, so ProgramPath is never written to
		/// XML. The DataContract serializer ignores the method and still writes the value unless it
		/// is null.
		/// </summary>
		public bool ShouldSerializeProgramPath()
		{
			return false;
		}

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string ProgramPath { get; set; } = "";

		/// <summary>
		/// XmlSerializer omits FirstManaged, but the DataContract serializer omits only the enum's
		/// zero value.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( AllowedProcess.FirstManaged )]
		public AllowedProcess AllowedProcesses;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string AllowedAppPoolNames;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string IISExpressAppPool;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string IISExpressConfig;

		/// <summary>
		/// Null means unspecified, and ShouldSerializeRunAs64Bit returns false for null so
		/// XmlSerializer skips it.
		/// </summary>
		[DefaultValue(null)]
		[DataMember( EmitDefaultValue = false )]
		public bool? RunAs64Bit;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( false )]
		public bool RunInIsolation;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( UnitTestFramework.VsTest )]
		public UnitTestFramework TestFramework;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( false )]
		public bool PassThroughExitCode;

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string ToolPath { get; set; } = "";

        [DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string Program { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string ProgramArguments { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string WorkingDirectory { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string ServiceName { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		public int ProcessId { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		public int WebPort { get; set; }

		/// <summary>
		/// IsNullable true would write xsi:nil for null, but ShouldSerializeWebDevVersion returns
		/// false then, so the element is left out.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( null )]
		[XmlElement( IsNullable=true )]
		public WebDevVersion? WebDevVersion { get; set; }

		public bool ShouldSerializeWebDevVersion()
		{
			return this.WebDevVersion.HasValue;
		}

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string VirtualPath { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string RequestUrl { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( ProfilerConnectAction.None )]
		public ProfilerConnectAction ConnectAction { get; set; }

		/// <summary>
		/// With IsNullable false, a null value writes no element instead of an xsi:nil one.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( null )]
		[XmlElement( IsNullable=false )]
		public ConnectStartInfo ConnectStartInfo
		{
			get;
			set;
		}

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string WinStorePackageId { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string WinStoreAppUserModelId { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string ProcessName { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( AttachType.UsingAPI )]
		public AttachType AttachType { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( false )]
		public bool UseDumpFile { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string AttachRuntimeVersion { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public ProcessFilter ProcessFilter { get; set; }

		/// <summary>
		/// The DataContract serializer always writes this, even at the zero value, because
		/// EmitDefaultValue is left true.
		/// </summary>
		[DataMember]
        public ProfilingType ProfilingType { get; set; }

		/// <summary>
		/// Gets or sets whether the application is a .NET Core application. 
		/// </summary>
		/// <remarks>
		/// Set to <c>null</c> if type is unknown.
		/// </remarks>
		[DefaultValue(null)]
		[DataMember( EmitDefaultValue = false )]
		public bool? IsDotNetCore { get; set; }

		/// <summary>
		/// Gets or sets how Silverlight applications should be started. 
		/// </summary>
		[DefaultValue(SilverlightStartType.ApplicationPackage)]
		[DataMember( EmitDefaultValue = false )]
		public SilverlightStartType SilverlightStartType { get; set; }

		/// <summary>
		/// XmlSerializer omits IsDotNetCore while it is null, so an unknown value stays absent from
		/// the XML.
		/// </summary>
		public bool ShouldSerializeIsDotNetCore()
		{
			return this.IsDotNetCore.HasValue;
		}

		public bool ShouldSerializeRunAs64Bit()
		{
			return RunAs64Bit.HasValue;
		}
	}
}
