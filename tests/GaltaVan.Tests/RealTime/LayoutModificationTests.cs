using System.Linq;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // The real-time view edits a working copy of the chosen layout: the layout item shows it as
    // modified ("Name*") while the copy differs from the saved layout, and the saved layout and
    // the stored layouts stay as they were.
    public class LayoutModificationTests
    {
        private static RealTimePresentationLayout CreateLayout()
        {
            var layout = new RealTimePresentationLayout("Standard");
            var category = new RealTimeSeriesCategorySettings(KnownRealTimeSeriesFactories.ManagedSeries, "Managed", "Managed memory");
            var group = new RealTimeSeriesGroup(KnownRealTimeSeriesFactories.ManagedSeries, "Types");
            group.AddSeries(new RealTimeSeriesSettings(KnownRealTimeSeriesFactories.ManagedSeries, "TotalBytes", SeriesPresentationType.Value));
            category.Items.Add(group);
            layout.Categories.Add(category);
            return layout;
        }

        [Fact]
        public void EditsBelowTheWorkingCopy_MarkTheLayoutModifiedUntilItMatchesAgain()
        {
            var saved = CreateLayout();
            var item = new RealTimeLayoutItem(saved, false);
            // The series comes from item.ActiveLayout, the working copy, so edits to it leave the
            // saved layout alone.
            var series = ((RealTimeSeriesGroup)item.ActiveLayout.Categories[0].Items[0]).Series[0];

            series.AccumulationSettings.AveragingWindow = 5;
            Assert.True(item.IsModified);
            Assert.Equal("Standard*", item.Text);
            // The saved layout keeps its averaging window of 0.
            Assert.Equal(0d, ((RealTimeSeriesGroup)saved.Categories[0].Items[0]).Series[0].AccumulationSettings.AveragingWindow);

            // Going back to the saved value clears the mark, so IsModified compares contents
            // rather than tracking edits.
            series.AccumulationSettings.AveragingWindow = 0;
            Assert.False(item.IsModified);

            item.ActiveLayout.Categories[0].Items.Clear();
            Assert.True(item.IsModified);

            // After Update with the working copy and a clone of it, the item is no longer
            // modified, yet the saved layout still has its one group.
            item.Update(item.ActiveLayout, item.ActiveLayout.Clone(true));
            Assert.False(item.IsModified);
            Assert.Single(saved.Categories[0].Items);
        }

        [Fact]
        public void AssignedLayouts_AreCopiesWithTheSelectionKept_AnnouncedOnce()
        {
            var source = new RealTimeLayoutsStorage();
            source.Collection.Add(new RealTimePresentationLayout("A"));
            source.Collection.Add(CreateLayout());
            source.SelectedLayout = source.Collection.Last();
            var target = new RealTimeLayoutsStorage();
            int changes = 0;
            target.Changed += (s, e) => changes++;

            target.Assign(source);

            // Assign raises Changed once for the whole copy, not once per layout.
            Assert.Equal(1, changes);
            Assert.Equal("Standard", target.SelectedLayout.Name);
            Assert.NotSame(source.SelectedLayout, target.SelectedLayout);
            // The selected layout is a copy, and Matches finds it equal in content.
            Assert.True(RealTimePresentationItem.Matches(source.SelectedLayout, target.SelectedLayout));
        }
    }
}
