using GaltaVan.Profiler.RealTime.Memory;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A delta write starts each GC buffer at the first GC sample whose report is at or after the
    // requested report; past the newest one it gives TotalCount, before the oldest the base.
    public class RuntimeRealTimeDataTests
    {
        [Theory]
        [InlineData(6, 2)]
        [InlineData(5, 1)]
        [InlineData(9, 3)]
        [InlineData(2, 0)]
        public void FindStartIndex_GivesFirstSampleAtOrAfterReport(int reportIndex, int expected)
        {
            var indices = new IndicesHistoryBuffer(0);
            indices.Add(3);
            indices.Add(5);
            indices.Add(8);

            Assert.Equal(expected, RuntimeRealTimeData.FindStartIndex(indices, reportIndex));
        }
    }
}
