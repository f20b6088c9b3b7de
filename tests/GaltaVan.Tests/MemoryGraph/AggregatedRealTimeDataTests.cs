using System.IO;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.MemoryGraph
{
	public class AggregatedRealTimeDataTests
	{
		private static AggregatedRealTimeEntryData RoundTrip(AggregatedRealTimeEntryData source, AggregatedRealTimeEntryData target)
		{
			// One stream serves both the writer and the reader, rewound in between.
			var stream = new MemoryStream();
			source.Write(new BinaryWriter(stream));
			stream.Position = 0;
			target.Read(new BinaryReader(stream));
			// The reader must consume exactly the bytes the writer produced.
			Assert.Equal(stream.Length, stream.Position);
			return target;
		}

		[Fact]
		public void DeltasFromSeveralSourcesAddUpAndMissingGroupsStayNull()
		{
			var data = new AggregatedRealTimeEntryData();
			// The two deltas add up to 3 + 2 = 5 instances and 300 + 50 = 350 bytes.
			data.AddDelta(new ExtendedSize(3, 300), false);
			data.AddDelta(new ExtendedSize(2, 50), true);

			Assert.Equal(5, data.TotalInstancesCount);
			Assert.Equal(350L, data.TotalBytesCount);
			// Only the delta group is marked changed; groups never fed stay null.
			Assert.Equal(RealTimeFieldFlags.Delta, data.ChangedFields);
			Assert.Null(data.LiveInstancesCount);
			Assert.Null(data.AllocsPerSec);
		}

		[Fact]
		public void ReducedGroupHidesItsValueButStaysChanged()
		{
			var data = new AggregatedRealTimeEntryData();
			data.AddGc(4, 1, false);
			// Reducing the GC group clears its values but keeps its changed flag.
			data.AggregateReducedGc(true);

			Assert.Null(data.UndisposedInstancesCount);
			Assert.Null(data.FinalizedInstancesCount);
			Assert.Equal(RealTimeFieldFlags.Gc, data.ChangedFields & RealTimeFieldFlags.Gc);
		}

		[Fact]
		public void StreamCarriesOnlyChangedGroupsAndReaderKeepsTheRest()
		{
			var first = new AggregatedRealTimeEntryData();
			first.AddDelta(new ExtendedSize(7, 700), true);
			// The full GC gives 5 live instances of 500 bytes and 2 disposed instances.
			first.AddFullGc(new ExtendedSize(5, 500), 2, true);
			var reader = RoundTrip(first, new AggregatedRealTimeEntryData());
			Assert.Equal(7, reader.TotalInstancesCount);
			Assert.Equal(500L, reader.LiveBytesCount);
			Assert.Equal(2, reader.DisposedInstancesCount);

			// Next report: the delta changed, the full-GC values did not and are not sent again.
			var second = new AggregatedRealTimeEntryData();
			second.AddDelta(new ExtendedSize(9, 900), true);
			// Passing false marks this full GC as unchanged, so it is not written. The reader
			// keeps 5 and 500 from the first report.
			second.AddFullGc(new ExtendedSize(1, 1), 0, false);
			// The same reader is reused, as a consumer would receive successive reports.
			RoundTrip(second, reader);
			Assert.Equal(9, reader.TotalInstancesCount);
			Assert.Equal(5, reader.LiveInstancesCount);
			Assert.Equal(500L, reader.LiveBytesCount);
		}
	}
}
