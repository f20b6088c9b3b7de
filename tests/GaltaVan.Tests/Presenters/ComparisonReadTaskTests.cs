using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.Presenters
{
	/// <summary>
	/// The main presenter compares snapshots through the comparison and reads it in read tasks:
	/// a read task started on one comparison must end when the snapshots are compared again.
	/// </summary>
	public class ComparisonReadTaskTests
	{
		/// <summary>
		/// Session whose primary process a test can set.
		/// </summary>
		private sealed class LoadedSession : ProfilerSession
		{
			public ProfiledProcess Process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.Process; }
			}
		}

		[Fact]
		public async Task ComparingAgainCancelsTheReadTasksOfTheOldComparison()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var instances = new InstanceSnapshot();
			instances.AddInstance(new TypeInstanceId(1), type, 100, InstanceState.Reachable, null, 0);
			var session = new LoadedSession();
			ProcessSnapshotHeader first = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			ProcessSnapshotHeader second = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			// A snapshot of another session, so comparing with it uses two sessions.
			ProcessSnapshotHeader otherSession = new SnapshotHeader(new LoadedSession(), 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			int versionChanges = 0;
			comparison.VersionChanged += (s, e) => versionChanges++;
			// Both snapshots come from one session; each comparison raises VersionChanged once.
			await comparison.CompareSnapshotsAsync(second, first, new OpInfoToken(CancellationToken.None));
			// Once the comparison has been awaited it is no longer modifying.
			Assert.False(comparison.IsModifying);
			Assert.False(comparison.DualSessions);
			Assert.Equal(1, versionChanges);

			var readStarted = new TaskCompletionSource<bool>();
			// A read task that ends only through cancellation.
			AsyncOp readOp = comparison.ExecuteReadTask(async token =>
			{
				readStarted.SetResult(true);
				await Task.Delay(Timeout.Infinite, token.CancellationToken);
			});
			// Waiting for the start makes the next comparison meet a running read.
			await readStarted.Task;

			await comparison.CompareSnapshotsAsync(second, otherSession, new OpInfoToken(CancellationToken.None));
			// Bounded wait of 10 seconds; if the delay wins, the read was not ended.
			Assert.Same(readOp.Task, await Task.WhenAny(readOp.Task, Task.Delay(10000)));
			Assert.True(readOp.IsCancelled);
			Assert.True(comparison.DualSessions);
			// The second comparison raises VersionChanged once more.
			Assert.Equal(2, versionChanges);
		}

		[Fact]
		public async Task FailedLeakAssertionsOfTheComparisonAreThoseWhoseInstancesAreLive()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var session = new LoadedSession();
			session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
			var live = new MemoryLeak("live", "T", null, new[] { new InstanceAndClassPair(new TypeInstanceId(1), type.ManagedType) });
			var gone = new MemoryLeak("gone", "T", null, new[] { new InstanceAndClassPair(new TypeInstanceId(2), type.ManagedType) });
			// Of the two leaks, only instance 1 is in the snapshot.
			session.Process.AddMemoryLeaks(new[] { live, gone });
			var instances = new InstanceSnapshot();
			instances.AddInstance(new TypeInstanceId(1), type, 10, InstanceState.Reachable, null, 0);
			ProcessSnapshotHeader snapshot = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null)) { PrimarySession = session };
			// A null second snapshot makes this a comparison of one snapshot.
			await comparison.CompareSnapshotsAsync(snapshot, null, new OpInfoToken(CancellationToken.None));

			Assert.True(session.Process.HasMemoryLeaks);
			// The process still gives each leak by its instance, live or not.
			Assert.Equal(new[] { gone }, session.Process.GetMemoryLeaksForInstance(new TypeInstanceId(2)));
			// The comparison reports only the leak whose instance is live in the snapshot.
			Assert.Equal(new[] { live }, comparison.GetMemoryLeaks());
		}

		[Fact]
		public async Task InstancesHeldByAnInstanceAreThoseTheRootsNoLongerReachWithoutIt()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			Func<uint, TypeInstanceId> id = n => new TypeInstanceId(n);
			// root 1 -> 2 -> {3, 4}, root 1 -> 5 -> 4: instance 2 alone keeps 3 alive, not 4.
			var instances = new InstanceSnapshot();
			instances.AddInstance(id(1), type, 1, InstanceState.Reachable, null, 0, id(2), id(5));
			instances.AddInstance(id(2), type, 10, InstanceState.Reachable, null, 0, id(3), id(4));
			instances.AddInstance(id(3), type, 100, InstanceState.Reachable, null, 0);
			instances.AddInstance(id(4), type, 1000, InstanceState.Reachable, null, 0);
			instances.AddInstance(id(5), type, 1, InstanceState.Reachable, null, 0, id(4));
			// The single root reaches instance 1; its referrer id is not among the instances.
			instances.AddRoot(id(1), new GCHandleRootReferrer(id(100), RootFlags.None, new TypeInstanceId[0]));
			ProcessSnapshotHeader snapshot = new SnapshotHeader(new LoadedSession(), 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, null, new OpInfoToken(CancellationToken.None));

			// Empty set that CalculateHeldBytesAsync fills with the held instances.
			var held = comparison.CreateInstanceSet();
			long heldBytes = await comparison.CalculateHeldBytesAsync(id(2), held, new OpInfoToken(CancellationToken.None));

			// 10 for instance 2 plus 100 for instance 3; the 1000 bytes of instance 4 are not
			// counted, as instance 5 still reaches it.
			Assert.Equal(110, heldBytes);
			// Sorted by value, so the check does not depend on the set's order.
			Assert.Equal(new[] { id(2), id(3) }, held.OrderBy(i => i.ToValue()));
		}
	}
}
