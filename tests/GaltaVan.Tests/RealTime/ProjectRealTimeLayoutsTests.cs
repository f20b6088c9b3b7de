using System.IO;
using System.Linq;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // The real-time layouts kept in a project file are what the sessions started from the project
    // get, and what the real-time view offers through the project's layout storage.
    public class ProjectRealTimeLayoutsTests
    {
        [Fact]
        public void SavedLayoutIsReadBackWithItsSourcesSeriesAndSelection()
        {
            // The folder under the temp path has a fixed name and is reused on each run;
            // CreateDirectory does nothing if it already exists.
            string folder = Path.Combine(Path.GetTempPath(), "rt-project-layouts");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "App.prfproj");
            // The test only checks that this id reads back equal.
            var factoryId = new RealTimeSeriesFactoryId("{6A1F3C1E-2B4D-4C55-9E61-0D6F2E7A9B10}");
            var project = new ProfilerProject(new ProfileProcessStartInfo(), new SessionSettings(), new DataCollectionRuleCollection(true));

            var layout = new RealTimePresentationLayout("Memory") { SourcesExpanded = false };
            layout.Settings.AccumulationSettings.AveragingWindow = 5;
            // Old.prfsession is never written; only its path is expected back.
            layout.Sources.Add(new RealTimeSourceItem(new RealTimeSourceReference(new SessionFileHeader(Path.Combine(folder, "Old.prfsession")), null), true)
            {
                IsPrimary = false,
                OriginTime = new TimeOffsetInfo { Category = "Snapshot", Text = "#2", TextIndex = 1 }
            });
            var category = new RealTimeSeriesCategorySettings(factoryId, "Gc", "GC");
            var group = new RealTimeSeriesGroup(factoryId, "Heaps") { IsIncluded = true };
            group.AddSeries(new RealTimeSeriesSettings(factoryId, "Gen0", SeriesPresentationType.Discrete) { AxisOrder = 2 });
            category.Items.Add(group);
            category.Items.Add(new RealTimeSeriesSettings(factoryId, "Bytes", SeriesPresentationType.AveragingWindow) { IsIncluded = false, Color = "Red" });
            layout.Categories.Add(category);
            // "Other" comes first, so the selected layout isn't the first one and both the order
            // and the selection are checked.
            project.RealTimeLayouts.Collection.Add(new RealTimePresentationLayout("Other"));
            project.RealTimeLayouts.Collection.Add(layout);
            project.RealTimeLayouts.SelectedLayout = layout;
            project.Save(path);

            // Reads through a new project built from the file, not the one in memory.
            RealTimeLayoutsStorage read = new ProfilerProject(path).RealTimeLayouts;

            Assert.Equal(new[] { "Other", "Memory" }, read.Collection.Select(l => l.Name));
            RealTimePresentationLayout loaded = read.SelectedLayout;
            Assert.Equal("Memory", loaded.Name);
            Assert.False(loaded.SourcesExpanded);
            Assert.Equal(5, loaded.Settings.AccumulationSettings.AveragingWindow);
            RealTimeSourceItem source = loaded.Sources.Single();
            Assert.Equal(Path.Combine(folder, "Old.prfsession"), source.SourceReference.Session.FilePath);
            Assert.True(source.IsIncluded);
            Assert.False(source.IsPrimary);
            Assert.Equal("#2", source.OriginTime.Text);
            Assert.Equal(1, source.OriginTime.TextIndex);

            RealTimeSeriesCategorySettings loadedCategory = loaded.Categories.Single();
            Assert.Equal(factoryId, loadedCategory.FactoryId);
            Assert.Equal("Gc", loadedCategory.CategoryKey);
            var loadedGroup = Assert.IsType<RealTimeSeriesGroup>(loadedCategory.Items[0]);
            Assert.Equal("Heaps", loadedGroup.ItemKey);
            Assert.True(loadedGroup.IsIncluded);
            // Presentation types that the file form doesn't name are read back unset.
            RealTimeSeriesSettings gen0 = loadedGroup.Series.Single();
            // The axis order of 2 is kept even though the presentation type is not.
            Assert.Equal(("Gen0", SeriesPresentationType.None, (int?)2), (gen0.ItemKey, gen0.PresentationType, gen0.AxisOrder));
            var bytes = Assert.IsType<RealTimeSeriesSettings>(loadedCategory.Items[1]);
            // A series placed straight in the category keeps its AveragingWindow type, its
            // IsIncluded of false and its colour.
            Assert.Equal(("Bytes", SeriesPresentationType.AveragingWindow, (bool?)false, "Red"), (bytes.ItemKey, bytes.PresentationType, bytes.IsIncluded, bytes.Color));
        }
    }
}
