using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.ResourceTracker
{
	/// <summary>
	/// The resource call stack browser lists the resource instances of the primary snapshot by
	/// allocating stack and resource, with the context the stack created them in.
	/// </summary>
	public class ResourceCallStacksTests
	{
		private sealed class Session : ProfilerSession
		{
		}

		[Fact]
		public async Task ResourceInstancesAreGroupedByStackAndResourceWithTheirCreationContext()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.MergedFunction, 10), CallStackId.Empty, CallContext.UnmanagedInterop);
			var callStack = new CallStack(process);
			callStack.SetCallStackId(new CallStackId(1));
			Assert.Equal(CallContext.UnmanagedInterop, callStack.CallContext);

			var heap = new UnmanagedResource(Guid.NewGuid(), "Kernel", "HeapBlock", true);
			var instances = new InstanceSnapshot();
			instances.AddResourceInstance(new MemoryResourceInstance(new ResourceInstanceId(1), heap, 0x1000, 64, callStack, ResourceInstanceId.Empty, false));
			instances.AddResourceInstance(new MemoryResourceInstance(new ResourceInstanceId(2), heap, 0x2000, 32, callStack, ResourceInstanceId.Empty, false));
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, snapshot, new OpInfoToken(CancellationToken.None));

			IList<ComparedInstanceSetCallStack> stacks = await comparison.GetComparedCallStacksAsync(
				new TypeAndResourceFilter(false, true), 0, FunctionVisibilityLevel.All, new OpInfoToken(CancellationToken.None));
			ComparedResourceCallStack resourceStack = Assert.IsType<ComparedResourceCallStack>(Assert.Single(stacks));
			Assert.Equal(CallContext.UnmanagedInterop, resourceStack.CallContext);
			Assert.Equal(96, resourceStack.LiveBytesCount);
			Assert.Equal(2, resourceStack.LiveInstancesCount);
		}
	}
}
