using System.Collections.Generic;
using GaltaVan.NetMemProfiler.ViewModels;
using Xunit;

namespace GaltaVan.Tests.Mvvm
{
    // The grid captions as the main presenter switches them (per second, utilization percent,
    // resources included): the caption objects that columns are bound to keep their identity and
    // only change their text.
    public class FieldCaptionsTests
    {
        [Fact]
        public void PerSecond_ChangesTextOfTheSameCaption_AndNotifiesColumns()
        {
            var captions = new FieldCaptions();
            FieldCaption allocs = captions.AllocatedInstancesCount;
            var changed = new List<string>();
            allocs.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            captions.UpdateCaptions(true, false, true);

            Assert.Same(allocs, captions.AllocatedInstancesCount);
            Assert.Equal("Allocs/sec", allocs.Text);
            Assert.Equal(new[] { "Text" }, changed);
            Assert.Equal("N2", captions.AllocsFormat.Text);
            Assert.Equal("Type/Resource", captions.TypeOrResource.Text);
        }

        [Fact]
        public void UtilizationPercent_TakesPrecedenceOverPerSecond()
        {
            var captions = new FieldCaptions();

            captions.UpdateCaptions(true, true, false);

            Assert.Equal("Allocs in gen #0", captions.Gen0AllocsCount.Text);
            Assert.Equal("P1", captions.GenAllocsFormat.Text);
            Assert.True(captions.ShowUtilPercent);
            Assert.Equal("Type", captions.TypeOrResource.Text);
        }
    }
}
