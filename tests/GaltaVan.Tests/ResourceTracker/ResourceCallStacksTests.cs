using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.ResourceTracker
{
	/// <summary>
	/// The resource instance details show the root paths of the managed instances that wrap the
	/// resource instance. The resource call stack browser lists the resource instances of the primary snapshot by
	/// allocating stack and resource, with the context the stack created them in.
	/// </summary>
	public class ResourceCallStacksTests
	{
		/// <summary>
		/// A session whose primary process can be assigned after the process is built, because the
		/// process needs the session in its constructor.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
			internal ProfiledProcess Process;

			public override ProfiledProcess PrimaryProcess => this.Process;
		}

		[Fact]
		public async Task TheRootPathsOfAResourceInstanceLeadToTheInstancesThatWrapIt()
		{
			var session = new Session();
			session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
			// One managed type for every instance; which type it is plays no part in the paths.
			var type = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
			var handle = new UnmanagedResource(Guid.NewGuid(), "Kernel", "File", false);
			var resourceId = new ResourceInstanceId(7);
			var instances = new InstanceSnapshot();
			// #2 wraps the resource instance and is held by #3 under a GC handle; #4 is unrelated.
			instances.AddInstance(new TypeInstanceId(2), type, 10, InstanceState.Reachable, null, 0, TypeInstanceId.FromInstanceId(resourceId));
			instances.AddInstance(new TypeInstanceId(3), type, 10, InstanceState.Reachable, null, 0, new TypeInstanceId(2));
			instances.AddInstance(new TypeInstanceId(4), type, 10, InstanceState.Reachable, null, 0);
			// A single root holds both #3 and #4. The graph must still keep #4 out, because it
			// leads to no wrapper.
			var root = new GCHandleRootReferrer(new TypeInstanceId(100), RootFlags.None, new TypeInstanceId[0]);
			instances.AddRoot(new TypeInstanceId(3), root);
			instances.AddRoot(new TypeInstanceId(4), root);
			// The resource instance has no call stack. Its wrapper is found only through #2's
			// reference to the resource id.
			instances.AddResourceInstance(new MemoryResourceInstance(resourceId, handle, 0x10, 0, null, ResourceInstanceId.Empty, false));
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			// Only a primary snapshot is needed, so the comparison snapshot is left empty.
			await comparison.CompareSnapshotsAsync(new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances),
				ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

			ResourceInstanceBase instance = comparison.GetResourceInstance(resourceId);
			// The graph starts from the instances that wrap the resource, not from the resource
			// instance itself.
			var builder = new RootGraphBuilder(comparison, instance.WrapperInstances.Select(w => w.TypeInstanceId), InstanceGraphRoots.All);
			builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));

			InstanceRootGraph graph = builder.RootGraph;
			// #3's root is reached, so the root path runs #2 → #3 → the GC handle.
			Assert.Same(root, Assert.Single(graph.RootNodes).Root);
			Assert.NotNull(graph[new TypeInstanceId(2)]);
			Assert.NotNull(graph[new TypeInstanceId(3)]);
			// #4 shares the root but references nothing that leads to #2, so it has no node.
			Assert.Null(graph[new TypeInstanceId(4)]);
		}

		[Fact]
		public async Task ResourceInstancesAreGroupedByStackAndResourceWithTheirCreationContext()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			// Call stack 1 is registered with the UnmanagedInterop context. The CallStack below
			// takes its context from this registration.
			process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.MergedFunction, 10), CallStackId.Empty, CallContext.UnmanagedInterop);
			var callStack = new CallStack(process);
			callStack.SetCallStackId(new CallStackId(1));
			Assert.Equal(CallContext.UnmanagedInterop, callStack.CallContext);

			var heap = new UnmanagedResource(Guid.NewGuid(), "Kernel", "HeapBlock", true);
			var instances = new InstanceSnapshot();
			// Two allocations from the same stack and the same resource must end up in one entry:
			// 64 + 32 = 96 bytes over 2 instances.
			instances.AddResourceInstance(new MemoryResourceInstance(new ResourceInstanceId(1), heap, 0x1000, 64, callStack, ResourceInstanceId.Empty, false));
			instances.AddResourceInstance(new MemoryResourceInstance(new ResourceInstanceId(2), heap, 0x2000, 32, callStack, ResourceInstanceId.Empty, false));
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			// The snapshot is compared with itself, so the figures below are those of the one
			// primary snapshot.
			await comparison.CompareSnapshotsAsync(snapshot, snapshot, new OpInfoToken(CancellationToken.None));

			IList<ComparedInstanceSetCallStack> stacks = await comparison.GetComparedCallStacksAsync(
				new TypeAndResourceFilter(false, true), 0, FunctionVisibilityLevel.All, new OpInfoToken(CancellationToken.None));
			// Exactly one entry is expected: both instances share the stack and resource, so
			// grouping must not split them.
			ComparedResourceCallStack resourceStack = Assert.IsType<ComparedResourceCallStack>(Assert.Single(stacks));
			Assert.Equal(CallContext.UnmanagedInterop, resourceStack.CallContext);
			// 64 + 32 = 96.
			Assert.Equal(96, resourceStack.LiveBytesCount);
			Assert.Equal(2, resourceStack.LiveInstancesCount);
		}
	}
}
