using System;
using A;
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
            var sent = new Wire.ProfileProcessStartInfo(Wire.ProfilingType.Application, @"C:\app\old.exe")
            {
                Program = @"C:\app\App.exe",
                ProgramArguments = null,
                WorkingDirectory = @"C:\app",
                AttachRuntimeVersion = "4.0.30319",
            };
            sent.AllowedProcesses = Wire.AllowedProcess.FirstManaged;

            var info = ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(sent);

            Assert.Equal(typeof(GaltaVan.Profiler.ProfileProcessStartInfo), info.GetType());
            Assert.Equal(ProfilingType.Application, info.ProfilingType);
            // Program wins over ProgramPath; a missing text becomes "".
            Assert.Equal(@"C:\app\App.exe", info.ProgramPath);
            Assert.Equal("", info.ProgramArguments);
            Assert.Equal(@"C:\app", info.WorkingDirectory);
            Assert.Equal(new Version(4, 0, 30319), info.AttachRuntimeVersion);
            // The two enums order their members differently: FirstManaged is 0 on the wire, 1 here.
            Assert.Equal(AllowedProcess.FirstManaged, info.AllowedProcesses);
        }

        [Fact]
        public void UnknownStartInfoTypeIsRefused()
        {
            Assert.Throws<NotImplementedException>(() => ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(new OtherStartInfo()));
        }

        private sealed class OtherStartInfo : Wire.ProfileProcessStartInfo
        {
        }
    }
}
