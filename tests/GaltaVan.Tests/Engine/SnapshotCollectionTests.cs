using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using Xunit;
using Serialized = GaltaVan.NetMemProfiler.Core.Serialization.SnapshotCollection;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// A snapshot request reaches the profiler agent as the serialized SnapshotCollection of the
	/// same value.
	/// </summary>
	public class SnapshotCollectionTests
	{
		[Theory]
		[InlineData(SnapshotCollection.SessionDebugSnapshot, Serialized.DebugSnapshot)]
		[InlineData(SnapshotCollection.CollectAndFetch, Serialized.FullGC)]
		[InlineData(SnapshotCollection.Peak, Serialized.Peak)]
		[InlineData(SnapshotCollection.TypeOnly, Serialized.TypeOnly)]
		public void RequestsAreSentAsTheSerializedCollectionOfTheSameKind(SnapshotCollection collection, Serialized expected)
		{
			Assert.Equal(expected, collection.Convert());
		}
	}
}
