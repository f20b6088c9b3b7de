using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Filters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// UpdateComparisonAsync compares again only when the snapshots or the limits it is given
	/// differ from the current ones.
	/// </summary>
	public class ComparisonUpdateTests
	{
		private sealed class LoadedSession : ProfilerSession
		{
		}

		private static readonly ManagedRuntime Runtime = new ManagedRuntime(new Version(4, 0));
		private static readonly RuntimeType TypeA = new RuntimeType(Runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);

		/// <summary>
		/// Each id becomes a reachable TypeA instance of size 10 in the main process of snapshot
		/// number `number`.
		/// </summary>
		private static ProcessSnapshotHeader Snapshot(ProfilerSession session, int number, params uint[] ids)
		{
			var instances = new InstanceSnapshot();
			foreach (uint id in ids)
				instances.AddInstance(new TypeInstanceId(id), TypeA, 10, InstanceState.Reachable, null, 0);
			return new SnapshotHeader(session, number, "#" + number, SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
		}

		[Fact]
		public async Task UpdateComparesAgainOnlyWhenTheSnapshotsOrSettingsChanged()
		{
			var session = new LoadedSession();
			ProcessSnapshotHeader older = Snapshot(session, 1, 1), newer = Snapshot(session, 2, 1, 2);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			int comparisons = 0;
			comparison.ComparedSnapshotsChanged += (s, e) => comparisons++;
			var token = new OpInfoToken(CancellationToken.None);

			await comparison.UpdateComparisonAsync(newer, older, null, null, null, (TypeInstancesFilterDefinition)null, token);
			// The same snapshots and no limits: no new comparison, so the event count stays at 1.
			await comparison.UpdateComparisonAsync(newer, older, null, null, null, (TypeInstancesFilterDefinition)null, token);
			Assert.Equal(1, comparisons);
			Assert.Same(older, comparison.ComparisonSnapshot);

			// Dropping the older snapshot and adding a runtime is a change: it compares again.
			// With no older snapshot there is no new or removed data, and the runtime becomes the
			// execution-context filter.
			await comparison.UpdateComparisonAsync(newer, null, Runtime, null, null, (TypeInstancesFilterDefinition)null, token);
			Assert.Equal(2, comparisons);
			Assert.False(comparison.HasNewAndRemovedData);
			Assert.Same(Runtime, comparison.ExecutionContextFilter.Runtime);
		}

		// "Compare again limited to the shown filter" and the runtime and AppDomain selectors: the
		// compared types and their instance lists hold only the instances within the limits, while
		// an instance outside them is still found by its id.
		[Fact]
		public async Task TheComparisonIsLimitedToTheFilterRuntimeAndAppDomainItIsUpdatedWith()
		{
			var session = new LoadedSession();
			var otherRuntime = new ManagedRuntime(new Version(2, 0));
			var typeB = new RuntimeType(otherRuntime, new RuntimeTypeId(2), new ManagedType(new ManagedTypeId(2)), null);
			var older = new InstanceSnapshot();
			older.AddInstance(new TypeInstanceId(4), TypeA, 10, InstanceState.Reachable | InstanceState.LargeOrGen2, null, 0);
			older.AddInstance(new TypeInstanceId(5), TypeA, 10, InstanceState.Reachable, null, 0);
			var newer = new InstanceSnapshot();
			newer.AddInstance(new TypeInstanceId(1), TypeA, 10, InstanceState.Reachable | InstanceState.LargeOrGen2, null, 0).AppDomainId = 1;
			newer.AddInstance(new TypeInstanceId(2), TypeA, 10, InstanceState.Reachable, null, 0).AppDomainId = 1;
			newer.AddInstance(new TypeInstanceId(3), typeB, 10, InstanceState.Reachable | InstanceState.LargeOrGen2, null, 0).AppDomainId = 2;
			ProcessSnapshotHeader olderHeader = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, older);
			ProcessSnapshotHeader newerHeader = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, newer);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			var token = new OpInfoToken(CancellationToken.None);

			// The generation 2 filter keeps instance 1 of the newer snapshot and instance 4 of the
			// older one. For TypeA that gives 1 live instance, 1 new (id 1 is not in the older
			// snapshot) and 1 removed (id 4).
			await comparison.UpdateComparisonAsync(newerHeader, olderHeader, null, null, null, new GenerationFilterDefinition(2), token);
			ComparedTypeInfo a = comparison.GetComparedType(TypeA.ManagedType);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { a.LiveInstancesCount, a.NewLiveInstancesCount, a.RemovedLiveInstancesCount });
			Assert.Equal(new[] { new TypeInstanceId(1) }, comparison.GetTypeInstances(TypeA.ManagedType, true, 10, TypeInstanceId.Empty, out RetrievedInstances retrieved));
			Assert.Equal(new[] { new TypeInstanceId(4) }, comparison.GetTypeInstances(TypeA.ManagedType, false, 10, TypeInstanceId.Empty, out retrieved));
			// Instance 2 is outside the filter but is still found by id, and it is new because the
			// older snapshot lacks it.
			Assert.True(comparison.GetTypeInstance(new TypeInstanceId(2)).IsNew);

			// A comparison without limits (as of a new live snapshot) keeps none, so the same
			// limited update compares again.
			await comparison.CompareSnapshotsAsync(newerHeader, olderHeader, token);
			Assert.Null(comparison.ComparisonTypeInstancesFilter);
			await comparison.UpdateComparisonAsync(newerHeader, olderHeader, null, null, null, new GenerationFilterDefinition(2), token);
			Assert.Equal(1, comparison.GetComparedType(TypeA.ManagedType).LiveInstancesCount);

			// Only instance 3, of typeB, belongs to otherRuntime, so typeB is the only compared
			// type.
			await comparison.UpdateComparisonAsync(newerHeader, olderHeader, otherRuntime, null, null, null, token);
			Assert.Equal(new[] { typeB.ManagedType }, comparison.GetComparedTypes().Select(t => t.TypeInfo));

			// Instances 1 and 2 are in AppDomain 1; instance 3 is in AppDomain 2 and is left out,
			// which leaves one type with 2 live instances.
			await comparison.UpdateComparisonAsync(newerHeader, null, null, new ManagedAppDomain(1, "Default"), null, null, token);
			Assert.Equal(2, comparison.GetComparedTypes().Single().LiveInstancesCount);
		}

		[Fact]
		public async Task TypeInstancesAreCutAtTheMaximumButKeepTheIncludedInstance()
		{
			var session = new LoadedSession();
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			// The newer snapshot holds 1, 2 and 3; the older one holds only 4.
			await comparison.CompareSnapshotsAsync(Snapshot(session, 2, 1, 2, 3), Snapshot(session, 1, 4), new OpInfoToken(CancellationToken.None));

			// True asks for the newer snapshot's instances and false for the older's. The maximum
			// of 10 is above 3, so all of them are returned.
			TypeInstanceId[] all = comparison.GetTypeInstances(TypeA.ManagedType, true, 10, TypeInstanceId.Empty, out RetrievedInstances retrieved);
			Assert.Equal(RetrievedInstances.All, retrieved);
			Assert.Equal(new uint[] { 1, 2, 3 }, all.Select(i => i.ToValue()).OrderBy(v => v));

			// With a maximum of 2 out of 3, the result is cut and marked Missing, but the included
			// id 3 is kept in it. The order is not fixed.
			TypeInstanceId[] cut = comparison.GetTypeInstances(TypeA.ManagedType, true, 2, new TypeInstanceId(3), out retrieved);
			Assert.Equal(RetrievedInstances.Missing, retrieved);
			Assert.Equal(2, cut.Length);
			Assert.Contains(new TypeInstanceId(3), cut);

			Assert.Equal(new[] { new TypeInstanceId(4) }, comparison.GetTypeInstances(TypeA.ManagedType, false, 10, TypeInstanceId.Empty, out retrieved));
		}
	}
}
