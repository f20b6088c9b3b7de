using System;
using System.Linq;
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
	public class ComparisonUpdateTests
	{
		private sealed class LoadedSession : ProfilerSession
		{
		}

		private static readonly ManagedRuntime Runtime = new ManagedRuntime(new Version(4, 0));
		private static readonly RuntimeType TypeA = new RuntimeType(Runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);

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
			await comparison.UpdateComparisonAsync(newer, older, null, null, null, (TypeInstancesFilterDefinition)null, token);
			Assert.Equal(1, comparisons);
			Assert.Same(older, comparison.ComparisonSnapshot);

			await comparison.UpdateComparisonAsync(newer, null, Runtime, null, null, (TypeInstancesFilterDefinition)null, token);
			Assert.Equal(2, comparisons);
			Assert.False(comparison.HasNewAndRemovedData);
			Assert.Same(Runtime, comparison.ExecutionContextFilter.Runtime);
		}

		[Fact]
		public async Task TypeInstancesAreCutAtTheMaximumButKeepTheIncludedInstance()
		{
			var session = new LoadedSession();
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(Snapshot(session, 2, 1, 2, 3), Snapshot(session, 1, 4), new OpInfoToken(CancellationToken.None));

			TypeInstanceId[] all = comparison.GetTypeInstances(TypeA.ManagedType, true, 10, TypeInstanceId.Empty, out RetrievedInstances retrieved);
			Assert.Equal(RetrievedInstances.All, retrieved);
			Assert.Equal(new uint[] { 1, 2, 3 }, all.Select(i => i.ToValue()).OrderBy(v => v));

			TypeInstanceId[] cut = comparison.GetTypeInstances(TypeA.ManagedType, true, 2, new TypeInstanceId(3), out retrieved);
			Assert.Equal(RetrievedInstances.Missing, retrieved);
			Assert.Equal(2, cut.Length);
			Assert.Contains(new TypeInstanceId(3), cut);

			Assert.Equal(new[] { new TypeInstanceId(4) }, comparison.GetTypeInstances(TypeA.ManagedType, false, 10, TypeInstanceId.Empty, out retrieved));
		}
	}
}
