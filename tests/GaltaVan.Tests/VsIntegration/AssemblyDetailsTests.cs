using System;
using System.IO;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
    // Starting a program under the Visual Studio debugger picks the debug engine by the
    // executable's processor and the host creator by its runtime and subsystem.
    public class AssemblyDetailsTests
    {
        [Fact]
        public void AnyCpuLibraryOfTheFourRuntimeIsRead()
        {
            var details = AssemblyDetails.FromFile(typeof(AssemblyDetailsTests).Assembly.Location, true);

            Assert.Equal(CPUVersion.AnyCPU, details.CPUVersion);
            Assert.Equal(FrameworkVersion.Fx40, details.FrameworkVersion);
            Assert.Equal(PESubSystem.Console, details.SubSystem);
        }

        [Fact]
        public void FileThatIsNoAssemblyGivesNullOnlyWhenAsked()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not an executable");

                Assert.Null(AssemblyDetails.FromFile(path, true));
                Assert.Throws<BadImageFormatException>(() => AssemblyDetails.FromFile(path, false));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
