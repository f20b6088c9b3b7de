using System;
using System.Linq;
using System.Runtime.InteropServices;
using GaltaVan.NetMemProfiler.VsIntegration;
using Microsoft.VisualStudio.OLE.Interop;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
    // A project selected in the projects tool window is shown in the Properties window, which
    // asks it for its property pages: every settings page of a project, packed one GUID after
    // another in a block that the caller frees.
    public class ProjectPropertyPagesTests
    {
        [Fact]
        public void ProjectOffersEverySettingsPageInOrder()
        {
            var pages = new CAUUID[1];
            ((ISpecifyPropertyPages)new ProjectProperties(null)).GetPages(pages);
            try
            {
                Type[] expected = { typeof(ProfilingLevelOptionsDialogPage), typeof(InstanceTrackingOptionsDialogPage),
                    typeof(GeneralOptionsDialogPage), typeof(LaunchOptionsDialogPage), typeof(SnapshotOptionsDialogPage),
                    typeof(SessionFileOptionsDialogPage), typeof(RealTimeOptionsDialogPage), typeof(MemLeakOptionsDialogPage),
                    typeof(InstanceDataCollectionOptionsDialogPage), typeof(CallStackSettingsDialogPage) };

                Assert.Equal((uint)expected.Length, pages[0].cElems);
                // Visual Studio tells the pages apart by GUID alone.
                Assert.Equal(expected.Length, expected.Select(t => t.GUID).Distinct().Count());
                for (int i = 0; i < expected.Length; i++)
                {
                    var id = (Guid)Marshal.PtrToStructure(new IntPtr(pages[0].pElems.ToInt64() + 16 * i), typeof(Guid));
                    Assert.Equal(expected[i].GUID, id);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pages[0].pElems);
            }
        }
    }
}
