using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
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

        // Visual Studio creates each page by its class id, which only the package's ProvideObject
        // registration gives it: an offered page without one can't be shown.
        [Fact]
        public void EveryOfferedPageIsRegisteredByThePackage()
        {
            var pages = new CAUUID[1];
            ((ISpecifyPropertyPages)new ProjectProperties(null)).GetPages(pages);
            try
            {
                var registered = RegisteredObjects().Select(n => typeof(ProjectProperties).Assembly.GetType(n.Split(',')[0]).GUID).ToList();
                for (int i = 0; i < pages[0].cElems; i++)
                    Assert.Contains((Guid)Marshal.PtrToStructure(new IntPtr(pages[0].pElems.ToInt64() + 16 * i), typeof(Guid)), registered);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pages[0].pElems);
            }
        }

        // Read from the metadata: under Mono the package type itself can't load (its fields hold WPF types).
        private static List<string> RegisteredObjects()
        {
            var names = new List<string>();
            using (var pe = new PEReader(File.OpenRead(typeof(ProjectProperties).Assembly.Location)))
            {
                var md = pe.GetMetadataReader();
                var package = md.TypeDefinitions.Select(md.GetTypeDefinition).Single(t => md.GetString(t.Name) == "MemProfilerVSPackage");
                foreach (var a in package.GetCustomAttributes().Select(md.GetCustomAttribute))
                {
                    var ctor = md.GetMemberReference((MemberReferenceHandle)a.Constructor);
                    if (md.GetString(md.GetTypeReference((TypeReferenceHandle)ctor.Parent).Name) != "ProvideObjectAttribute")
                        continue;
                    var blob = md.GetBlobReader(a.Value);
                    blob.ReadUInt16();
                    names.Add(blob.ReadSerializedString());
                }
            }
            return names;
        }
    }
}
