using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler.Memory.Graph;
using Xunit;

namespace GaltaVan.Tests.Graph
{
    /// <summary>
    /// The instance graph's options are kept in its settings, which the graph presenter (it needs the
    /// WPF application, so it is not built here) reads when it builds the graph; a change, reported
    /// by the setting's name, makes it build the graph again.
    /// </summary>
    public class InstanceGraphOptionsTests
    {
        [Fact]
        public void SettingsWithoutAProviderKeepTheFlippedOptionAndNameIt()
        {
            // The graph presenter starts with such settings until its owner hands on stored ones.
            var settings = new InstanceGraphSettings(null);
            var changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.NotEqual(GraphElementType.None, settings.IncludeGraphContents & GraphElementType.Held);
            settings.IncludeGraphContents ^= GraphElementType.Held;
            settings.IncludeLevel = 0;
            settings.IncludedRoots = InstanceGraphRoots.Static;

            Assert.Equal(GraphElementType.None, settings.IncludeGraphContents & GraphElementType.Held);
            Assert.Equal(0, settings.IncludeLevel);
            Assert.Equal(new[] { "IncludeGraphContents", "IncludeLevel", "IncludedRoots" }, changed);
        }
    }
}
