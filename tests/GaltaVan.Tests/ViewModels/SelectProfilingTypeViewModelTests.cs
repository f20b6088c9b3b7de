using System.Linq;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using ProfilingType = GaltaVan.Profiler.ProfilingType;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    // The wizard's profiling type page (SelectProfilingTypeViewModel): the list shows the allowed
    // types in a fixed order, keeps the selected type while it stays allowed, and names the attach
    // entry by whether debugger attach is allowed.
    public class SelectProfilingTypeViewModelTests
    {
        /// <summary>
        /// Exposes the page's allowed types and its list refresh, so tests can change what is
        /// allowed.
        /// </summary>
        private sealed class Page : SelectProfilingTypeViewModel
        {
            public void Allow(AllowedProfilingType types)
            {
                this.AllowedTypes = types;
                this.UpdateProfilingTypes();
            }
        }

        [Fact]
        public void AllowedTypes_ListTheirProfilingTypesInOrder()
        {
            var page = new Page();
            // The flags are given in any order, but the page lists the types in its own fixed
            // order. ASP appears as IIS Express.
            page.Allow(AllowedProfilingType.Service | AllowedProfilingType.Application | AllowedProfilingType.ASP);

            Assert.Equal(new[] { ProfilingType.Application, ProfilingType.IISExpress, ProfilingType.Service },
                page.ProfilingTypes.Select(t => t.ProfilingType).ToArray());
        }

        [Fact]
        public void SelectedType_IsKeptWhileAllowed_AndDroppedOtherwise()
        {
            var page = new Page();
            page.Allow(AllowedProfilingType.Application | AllowedProfilingType.Service);
            // Index 1 is Service, following the fixed order Application, Service.
            page.SelectedProfilingTypeItem = page.ProfilingTypes[1];

            // Allowing one more type rebuilds the list but keeps Service selected.
            page.Allow(AllowedProfilingType.Application | AllowedProfilingType.Service | AllowedProfilingType.UnitTest);
            Assert.Equal(ProfilingType.Service, page.SelectedProfilingTypeItem.ProfilingType);

            // Service is no longer allowed, so the selection is cleared rather than moved to
            // another item.
            page.Allow(AllowedProfilingType.Application);
            Assert.Null(page.SelectedProfilingTypeItem);
        }

        [Fact]
        public void AttachEntry_TellsWhetherOnlyApiAttachIsAllowed()
        {
            var page = new Page();
            page.Allow(AllowedProfilingType.ApiAttach);
            // Without debugger attach, the entry's name limits attaching to .NET 4.0 or later.
            Assert.Equal("Attached process (.NET 4.0 or later only)", page.ProfilingTypes.Single().ToString());

            page.Allow(AllowedProfilingType.ApiAttach | AllowedProfilingType.DbgAttach);
            Assert.Equal("Attached process", page.ProfilingTypes.Single().ToString());
        }
    }
}
