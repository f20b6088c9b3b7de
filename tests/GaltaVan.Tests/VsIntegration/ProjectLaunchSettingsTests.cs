using GaltaVan.Profiler.VsIntegration;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
	public class ProjectLaunchSettingsTests
	{
		[Fact]
		public void EnvironmentValueMayContainEqualsSign()
		{
			// Entries are separated by NUL and each is split at its first '=' only, so OPTS keeps
			// "-Dx=y".
			var env = ProjectLaunchSettings.SplitEnvironmentString("A=1\0OPTS=-Dx=y\0\0");
			Assert.Equal("1", env["A"]);
			Assert.Equal("-Dx=y", env["OPTS"]);
		}
	}
}
