using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.Model
{
	public class ProfilerProjectSerializationTests
	{
		/// <summary>
		/// Returns the XML text too, so a test can check which elements were not written.
		/// </summary>
		private static T XmlRoundTrip<T>(T value, out string xml)
		{
			var serializer = new XmlSerializer(typeof(T));
			var writer = new StringWriter();
			serializer.Serialize(writer, value);
			xml = writer.ToString();
			return (T)serializer.Deserialize(new StringReader(xml));
		}

		private static T ContractRoundTrip<T>(T value)
		{
			var serializer = new DataContractSerializer(typeof(T));
			var stream = new MemoryStream();
			serializer.WriteObject(stream, value);
			// WriteObject leaves the stream at its end, so it is rewound before reading.
			stream.Position = 0;
			return (T)serializer.ReadObject(stream);
		}

		[Fact]
		public void ProjectRoundTripsStartInfoSettingsAndRemoteConnection()
		{
			var project = new ProfilerProject
			{
				StartInfo = new ProfileProcessStartInfo(ProfilingType.Application, @"C:\app\App.exe")
				{
					ProgramArguments = "/fast",
					WorkingDirectory = @"C:\app",
					RunAs64Bit = false,
					WebDevVersion = null,
				},
				SessionSettings = new SessionSettings { MaxCollectedMemory = 4096 },
				ConnectionInfo = new RemoteAgentConnectionInfo
				{
					ConnectionName = "lab",
					Settings = new DirectRemoteProfilingConnectionSettings { ServerName = "host1", ServerPort = 6161 },
				},
			};

			string xml;
			var read = XmlRoundTrip(project, out xml);

			Assert.Equal(ProfilingType.Application, read.StartInfo.ProfilingType);
			Assert.Equal("/fast", read.StartInfo.ProgramArguments);
			Assert.Equal(@"C:\app", read.StartInfo.WorkingDirectory);
			Assert.False(read.StartInfo.RunAs64Bit.Value);
			Assert.Equal(4096, read.SessionSettings.MaxCollectedMemory);
			var direct = Assert.IsType<DirectRemoteProfilingConnectionSettings>(read.ConnectionInfo.Settings);
			Assert.Equal("host1", direct.ServerName);
			Assert.Equal(6161, direct.ServerPort);

			// The project file never holds the program path, defaults or an unset web version.
			Assert.DoesNotContain("ProgramPath", xml);
			// AllowedProcesses keeps its default for an application, FirstManaged, so it is not
			// written.
			Assert.DoesNotContain("AllowedProcesses", xml);
			Assert.DoesNotContain("WebDevVersion", xml);
			// As the path is never written, it reads back as an empty string, not null.
			Assert.Equal("", read.StartInfo.ProgramPath);
		}

		[Fact]
		public void StartInfoConstructorPlacesTheNameByProfilingType()
		{
			var app = new ProfileProcessStartInfo(ProfilingType.Application, "App.exe");
			var service = new ProfileProcessStartInfo(ProfilingType.Service, "Spooler");
			// For IIS the given name is not used: the program path stays empty and all processes
			// are allowed.
			var iis = new ProfileProcessStartInfo(ProfilingType.IIS, "ignored");

			Assert.Equal("App.exe", app.ProgramPath);
			Assert.Equal(AllowedProcess.FirstManaged, app.AllowedProcesses);
			Assert.Equal("Spooler", service.ServiceName);
			// A service name goes to ServiceName; the program path stays empty.
			Assert.Equal("", service.ProgramPath);
			Assert.Equal(AllowedProcess.All, iis.AllowedProcesses);
			Assert.Equal("", iis.ProgramPath);
		}

		[Fact]
		public void DerivedStartInfoKeepsItsTypeAndProgramPathThroughDataContract()
		{
			// The solution path given first becomes ProgramPath for this start info.
			ProfileProcessStartInfo startInfo = new AzureComputeEmulatorStartInfo(@"C:\s\Cloud.sln", @"C:\s\Cloud", "Cloud", @"bin\Debug")
			{
				ProcessFilter = new ProcessFilter { ProcessNames = new[] { "WaWorkerHost" }, FilterType = ProcessFilterType.Include },
			};

			// Declared as the base type, so the serializer has to carry the derived type itself.
			var read = ContractRoundTrip(startInfo);

			Assert.IsType<AzureComputeEmulatorStartInfo>(read);
			Assert.Equal(ProfilingType.AzureComputeEmulator, read.ProfilingType);
			// Unlike the XML project file, the data contract keeps ProgramPath.
			Assert.Equal(@"C:\s\Cloud.sln", read.ProgramPath);
			Assert.Equal(AllowedProcess.All, read.AllowedProcesses);
			Assert.Equal(new[] { "WaWorkerHost" }, read.ProcessFilter.ProcessNames);
		}

		[Fact]
		public void EmptyFilterDefinitionsReadBackAsEmptyAndAnotherElementIsRefused()
		{
			string xml;
			// An empty filter array must read back as an empty array, not null.
			var read = XmlRoundTrip(new ProfilerProject { FilterDefinitions = new FilterDefinitions { Filters = new object[0] } }, out xml);

			Assert.NotNull(read.FilterDefinitions.Filters);
			Assert.Empty(read.FilterDefinitions.Filters);
			IXmlSerializable other = new FilterDefinitions();
			// ReadXml refuses a root element that is not its own with an XmlException.
			Assert.Throws<XmlException>(() => other.ReadXml(XmlReader.Create(new StringReader("<Other/>"))));
		}
	}
}
