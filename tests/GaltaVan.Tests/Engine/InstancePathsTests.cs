using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// The shortest referrer path that the referrers tree expands to a root, as the comparison's
	/// instance paths search finds it.
	/// </summary>
	public class InstancePathsTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		[Fact]
		public async Task ReferrerPathLeadsFromTheLeafThroughItsHolderToTheRootInstance()
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			var node = new RuntimeType(runtime, new RuntimeTypeId(1), session.PrimaryProcess.AddUnitializedManagedType(new ManagedTypeId(1)), null);

			// 1 -> 2 -> 3 and 1 -> 4 -> 5 -> 3: the shorter way from leaf 3 back to root 1 is through 2;
			// the path lists the root first and leaves out the leaf.
			var instances = new InstanceSnapshot();
			// Instance 1 lists 4 before 2, so the shorter path through 2 is found even though it
			// comes second.
			instances.AddInstance(Id(1), node, 16, InstanceState.Reachable, null, 0, Id(4), Id(2));
			instances.AddInstance(Id(2), node, 16, InstanceState.Reachable, null, 0, Id(3));
			instances.AddInstance(Id(3), node, 16, InstanceState.Reachable, null, 0);
			instances.AddInstance(Id(4), node, 16, InstanceState.Reachable, null, 0, Id(5));
			instances.AddInstance(Id(5), node, 16, InstanceState.Reachable, null, 0, Id(3));

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances),
				ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			InstancePathsEnumerator search = comparison.CreateInstancePathsEnumerator(false);
			search.ResolveReferenceFields = false;
			// The leaf is 3 and the only root allowed is 1; the first path found is the shortest
			// one.
			ReferencesPath<TypeInstanceId> path = search.EnumReferrerPaths(new[] { Id(3) }, new[] { Id(1) }, new OpInfoToken(CancellationToken.None)).First();

			Assert.Equal(new[] { Id(1), Id(2) }, path.Entries.Select(e => e.Value));
		}
	}
}
