using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	public class SnapshotComparisonTests
	{
		private sealed class LoadedSession : ProfilerSession
		{
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		[Fact]
		public async Task ComparingTwoSnapshotsMatchesTypesAndReportsNewAndRemovedInstances()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var typeA = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var typeB = new RuntimeType(runtime, new RuntimeTypeId(2), new ManagedType(new ManagedTypeId(2)), null);
			var session = new LoadedSession();

			// A: the older snapshot has 100 + 50 = 150 bytes and the newer one 50 + 70 = 120. So
			// there are 2 live instances, a delta of 0 instances and a delta of -30 bytes.
			var older = new InstanceSnapshot();
			older.AddInstance(Id(1), typeA, 100, InstanceState.Reachable, null, 0);
			older.AddInstance(Id(2), typeA, 50, InstanceState.Reachable, null, 0);
			older.AddInstance(Id(3), typeB, 30, InstanceState.Reachable, null, 0);
			var newer = new InstanceSnapshot();
			// Instance 2 survives and references the new instance 4. Both GetReferences and the
			// referrer count of 4 depend on this.
			newer.AddInstance(Id(2), typeA, 50, InstanceState.Reachable, null, 0, Id(4));
			newer.AddInstance(Id(4), typeA, 70, InstanceState.Reachable, null, 2);
			newer.AddInstance(Id(5), typeB, 10, InstanceState.Reachable, null, 2);
			ProcessSnapshotHeader comparisonSnapshot = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, older);
			ProcessSnapshotHeader primarySnapshot = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, newer);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			int processChanges = 0;
			comparison.PrimaryProcessChanged += (s, e) => processChanges++;
			await comparison.CompareSnapshotsAsync(primarySnapshot, comparisonSnapshot, new OpInfoToken(CancellationToken.None));

			Assert.Same(primarySnapshot, comparison.PrimarySnapshot);
			Assert.True(comparison.HasNewAndRemovedData);
			// The first comparison sets the process once. Comparing again with the same primary
			// snapshot does not raise the event again.
			Assert.Equal(1, processChanges);
			ComparedTypeInfo a = comparison.GetComparedType(typeA.ManagedType);
			Assert.Equal(2, a.LiveInstancesCount);
			Assert.Equal(120, a.LiveBytesCount);
			Assert.Equal(new[] { Id(4) }, a.NewInstances);
			Assert.Equal(new[] { Id(1) }, a.RemovedInstances);
			Assert.Equal(0, a.DeltaLiveInstancesCount);
			Assert.Equal(-30, a.DeltaLiveBytesCount);
			ComparedTypeInfo b = comparison.GetComparedType(typeB.ManagedType);
			// B: 10 - 30 = -20, with instance 5 new and instance 3 removed.
			Assert.Equal(-20, b.DeltaLiveBytesCount);
			Assert.Equal(1, b.NewLiveInstancesCount);
			Assert.Equal(1, b.RemovedLiveInstancesCount);

			Assert.False(comparison.GetTypeInstance(Id(2)).IsNew);
			Assert.True(comparison.GetTypeInstance(Id(4)).IsNew);
			// A removed instance exists only in the older snapshot, so the primary snapshot does
			// not give it back.
			Assert.Null(comparison.GetTypeInstance(Id(1)));
			Assert.Equal(new[] { Id(4) }, comparison.GetTypeInstanceAccessor(Id(2)).GetReferences(null));
			Assert.Equal(1, comparison.GetTypeInstance(Id(4)).GetReferrersCount(ReferencesOption.AllReachable));

			// Showing the newer snapshot alone makes every instance new; the process stays the same.
			await comparison.CompareSnapshotsAsync(primarySnapshot, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));
			Assert.False(comparison.HasNewAndRemovedData);
			Assert.True(comparison.GetTypeInstance(Id(2)).IsNew);
			// With nothing to compare against, the delta equals the live count of A, 2.
			Assert.Equal(2, comparison.GetComparedType(typeA.ManagedType).DeltaLiveInstancesCount);
			Assert.Equal(1, processChanges);
		}
	}
}
