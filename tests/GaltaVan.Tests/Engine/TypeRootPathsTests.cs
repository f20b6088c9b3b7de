using System;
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
	/// The root paths of a type's instances: the shortest paths from the strong roots, merged
	/// when they pass the same types.
	/// </summary>
	public class TypeRootPathsTests
	{
		/// <summary>
		/// The process is made on first access and then kept. The types added to it and the
		/// snapshot all belong to the same process.
		/// </summary>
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
		public async Task InstancesHeldThroughTheSameTypeShareOneMergedRootPath()
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			var holder = new RuntimeType(runtime, new RuntimeTypeId(1), session.PrimaryProcess.AddUnitializedManagedType(new ManagedTypeId(1)), null);
			var leaf = new RuntimeType(runtime, new RuntimeTypeId(2), session.PrimaryProcess.AddUnitializedManagedType(new ManagedTypeId(2)), null);
			holder.AddField(new TypeField(1, holder, "first", FieldAttributes.Private, 0, CorElementType.CLASS, leaf, false, false));
			holder.AddField(new TypeField(2, holder, "second", FieldAttributes.Private, 0, CorElementType.CLASS, leaf, false, false));

			// Holder 1 is held by a static field and references leaves 2 and 3; leaf 4 is
			// unreachable, leaf 5 is a root itself.
			var instances = new InstanceSnapshot();
			instances.AddInstance(Id(1), holder, 16, InstanceState.Reachable, null, 0, Id(2), Id(3));
			instances.AddInstance(Id(2), leaf, 12, InstanceState.Reachable, null, 0);
			instances.AddInstance(Id(3), leaf, 12, InstanceState.Reachable, null, 0);
			// A state of 0 sets no InstanceState flags.
			instances.AddInstance(Id(4), leaf, 12, 0, null, 0);
			instances.AddInstance(Id(5), leaf, 12, InstanceState.Reachable, null, 0);
			// The same static field roots both holder 1 and leaf 5.
			var staticField = new TypeField(3, leaf, "s_holder", FieldAttributes.Static, 0, CorElementType.CLASS, holder, false, false);
			instances.AddRoot(Id(1), new StaticRootReferrer(staticField, null));
			instances.AddRoot(Id(5), new StaticRootReferrer(staticField, null));

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances),
				ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			RetrievedTypeRootPaths paths = await comparison.GetShortestTypeRootPathsAsync(
				new[] { Id(2), Id(3), Id(4), Id(5) }, false, 0, RootPathTrunc.None, int.MaxValue, 10, new OpInfoToken(CancellationToken.None));

			// Leaf 4 is unreachable and is not counted, which leaves 2, 3 and 5.
			Assert.Equal(3, paths.InstanceCount);
			// One path goes through the holder, for leaves 2 and 3. The other is the root of leaf
			// 5 itself, with no entries.
			Assert.Equal(2, paths.GetTypeRootPaths().Count);
			TypeRootPathInfo viaHolder = Assert.Single(paths.GetTypeRootPaths(), p => p.RootPath.Entries.Count == 1);
			Assert.Equal(2, viaHolder.LiveInstancesCount);
			// 12 + 12 = 24, from leaves 2 and 3.
			Assert.Equal(24, viaHolder.LiveBytesCount);
			Assert.True(viaHolder.Contains(Id(3)) && !viaHolder.Contains(Id(5)));
			RootPathEntry<ManagedType> entry = viaHolder.RootPath.Entries[0];
			Assert.Same(holder.ManagedType, entry.Value);
			// Both leaf fields of the holder, first and second, are merged into the one entry.
			Assert.Equal(2, entry.ReferenceFields.Count);
			Assert.IsType<StaticRootReferrer>(viaHolder.RootPath.RootReferrer);
		}
	}
}
