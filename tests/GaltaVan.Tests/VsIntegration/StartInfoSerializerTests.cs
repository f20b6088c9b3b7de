using System;
using System.IO;
using System.Runtime.Serialization;
using A;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Profiler;
using Xunit;
using Wire = GaltaVan.Profiler.VsIntegration.Serialization;

namespace GaltaVan.Tests.VsIntegration
{
    /// <summary>
    /// A start info that Visual Studio sends over the out-of-process contract, turned into the
    /// profiler's own start info.
    /// </summary>
    public class StartInfoSerializerTests
    {
        [Fact]
        public void ApplicationStartInfoIsCopiedAndAllowedProcessesMappedByName()
        {
            // The constructor path differs from Program, so the test shows which of the two wins.
            var sent = new Wire.ProfileProcessStartInfo(Wire.ProfilingType.Application, @"C:\app\old.exe")
            {
                Program = @"C:\app\App.exe",
                ProgramArguments = null,
                WorkingDirectory = @"C:\app",
                AttachRuntimeVersion = "4.0.30319",
            };
            sent.AllowedProcesses = Wire.AllowedProcess.FirstManaged;

            var info = ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(sent);

            // Exactly the base start info type, not a derived one.
            Assert.Equal(typeof(GaltaVan.Profiler.ProfileProcessStartInfo), info.GetType());
            Assert.Equal(ProfilingType.Application, info.ProfilingType);
            // Program wins over ProgramPath; a missing text becomes "".
            Assert.Equal(@"C:\app\App.exe", info.ProgramPath);
            Assert.Equal("", info.ProgramArguments);
            Assert.Equal(@"C:\app", info.WorkingDirectory);
            // The version text is parsed into a Version.
            Assert.Equal(new Version(4, 0, 30319), info.AttachRuntimeVersion);
            // The two enums order their members differently: FirstManaged is 0 on the wire, 1 here.
            Assert.Equal(AllowedProcess.FirstManaged, info.AllowedProcesses);
        }

        [Fact]
        public void AzureStartInfoKeepsItsEmulatorSettings()
        {
            var sent = new Wire.AzureComputeEmulatorStartInfo(@"C:\src\Cloud.sln", @"C:\src\Cloud", "Cloud", @"C:\src\Cloud\bin")
            {
                Configuration = "Release",
                Platform = "x64",
                UseFullEmulator = true,
            };

            var info = (GaltaVan.Profiler.AzureComputeEmulatorStartInfo)ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(sent);

            Assert.Equal(@"C:\src\Cloud", info.ProjectFolder);
            Assert.Equal("Release", info.Configuration);
            Assert.Equal("x64", info.Platform);
            Assert.True(info.UseFullEmulator);
        }

        [Fact]
        public void ProjectStartInfoCrossesTheDataContractWithProjectAndCanDeploy()
        {
            // Round-tripped through a DataContractSerializer declared on the base contract type,
            // so the derived type and its flags must survive as a known type.
            var sent = new Wire.VsProjectProfileProcessStartInfo(new VsProject("App", null), true, true);
            var serializer = new DataContractSerializer(typeof(Wire.ProfileProcessStartInfo));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            // Rewind the stream before reading the object back.
            stream.Position = 0;

            var info = ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo((Wire.ProfileProcessStartInfo)serializer.ReadObject(stream));

            var projectInfo = (VsProjectProfileProcessStartInfo)info;
            Assert.True(projectInfo.CanDeploy);
            // The project goes back to Visual Studio to start it (ProfilerMainView.StartProcessAsync).
            Assert.Equal("App", projectInfo.Project?.ProjectName);
        }

        [Fact]
        public void UnknownStartInfoTypeIsRefused()
        {
            // A contract type with no mapping throws rather than yielding a null or default start
            // info.
            Assert.Throws<NotImplementedException>(() => ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(new OtherStartInfo()));
        }

        [Fact]
        public void ProjectStartInfoCloneKeepsCanDeploy()
        {
            var sent = new Wire.VsProjectProfileProcessStartInfo(null, false, true);

            // Clone must carry CanDeploy over along with the base fields.
            var info = (VsProjectProfileProcessStartInfo)ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(sent).Clone();

            Assert.True(info.CanDeploy);
        }

        /// <summary>
        /// A contract type the converter has no mapping for.
        /// </summary>
        private sealed class OtherStartInfo : Wire.ProfileProcessStartInfo
        {
        }
    }
}
