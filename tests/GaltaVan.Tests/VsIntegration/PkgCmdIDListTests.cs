using System.Linq;
using System.Reflection;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
    /// <summary>
    /// The package associates every cmdid* of PkgCmdIDList with its command in one AssociatedCommands
    /// under one command group, which refuses a CommandID given twice: two cmdids sharing a value (one
    /// taking an IDC_* id another already has) would stop the package's initialization.
    /// </summary>
    public class PkgCmdIDListTests
    {
        [Fact]
        public void EveryCmdidHasAValueOfItsOwn()
        {
            var list = typeof(GaltaVan.Profiler.ProfilerFolders).Assembly
                .GetType("GaltaVan.NetMemProfiler.VsIntegration.PkgCmdIDList", true);
            var cmdids = list.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.Name.StartsWith("cmdid")).ToList();

            var shared = cmdids.GroupBy(f => (uint)f.GetValue(null)).Where(g => g.Count() > 1)
                .Select(g => string.Join("=", g.Select(f => f.Name)));

            Assert.True(cmdids.Count > 30);
            Assert.Empty(shared);
        }
    }
}
