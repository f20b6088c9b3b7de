using System;
using System.Linq;
using GaltaVan.NetMemProfiler.Guides;
using Xunit;

namespace GaltaVan.Tests.Guides
{
    /// <summary>
    /// The guides that the start page and the tasks pane list, with the images they read from the
    /// profiler's resources.
    /// </summary>
    public class ProfilerGuidesTests
    {
        [Fact]
        public void RegisteredGuidesAreListedWithTheirImages()
        {
            // The guides' runners hold guide steps, whose images are WPF types. Mono refuses a type
            // for good once a test has made it load one of those (as listing an assembly's types
            // does), so the guides are listed in a domain of their own.
            AppDomain domain = AppDomain.CreateDomain("guides", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ListGuides);

                Assert.Equal(new[] { nameof(MemLeakGuide), nameof(OpPeakUsageGuide), nameof(ProcessPeakUsageGuide) },
                    (string[])domain.GetData("types"));
                Assert.DoesNotContain((string[])domain.GetData("titles"), string.IsNullOrEmpty);
                Assert.Equal(new[] { 24, 24, 24 }, (int[])domain.GetData("imageWidths"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ListGuides()
        {
            ProfilerGuide[] guides = ProfilerGuidesManager.GetRegisteredGuides().Cast<ProfilerGuide>().ToArray();
            AppDomain.CurrentDomain.SetData("types", guides.Select(g => g.GetType().Name).ToArray());
            AppDomain.CurrentDomain.SetData("titles", guides.Select(g => g.Title).ToArray());
            AppDomain.CurrentDomain.SetData("imageWidths", guides.Select(g => g.Image?.Width ?? 0).ToArray());
        }
    }
}
