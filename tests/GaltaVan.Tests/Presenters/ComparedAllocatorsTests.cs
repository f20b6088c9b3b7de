using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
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
	/// The methods view reads the compared instances by function: the allocators of the functions
	/// of the allocation stacks, the call tree of one function, and the stacks through some
	/// functions.
	/// </summary>
	public class ComparedAllocatorsTests
	{
		/// <summary>
		/// Exposes the process as the primary process of the session.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
			internal ProfiledProcess Process;

			public override ProfiledProcess PrimaryProcess => Process;
		}

		private readonly Session session = new Session();
		private readonly ProfiledProcess process;
		/// <summary>
		/// Kept as a field because the allocators are also keyed by the declaring type of Caller.
		/// </summary>
		private readonly ManagedType callerType = new ManagedType(new ManagedTypeId(1));
		private readonly ManagedMethod caller;
		private readonly ManagedMethod callee;

		public ComparedAllocatorsTests()
		{
			process = session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
			caller = new ManagedMethod(1, null, 0, callerType, "Caller", null, null, true, null);
			callee = new ManagedMethod(2, null, 0, new ManagedType(new ManagedTypeId(2)), "Callee", null, null, true, null);
			// Call stack 2 allocates in Callee, called from Caller (stack 1).
			process.AddCallStack(new CallStackId(1), new CallStackFrame(caller, 0), CallStackId.Empty);
			process.AddCallStack(new CallStackId(2), new CallStackFrame(callee, 0), new CallStackId(1));
		}

		private CallStack Stack(uint id)
		{
			var cs = new CallStack(process);
			cs.SetCallStackId(new CallStackId(id));
			return cs;
		}

		[Fact]
		public async Task FunctionsCountWhatTheyAndTheirCalleesAllocate()
		{
			var runtime = new ManagedRuntime(new System.Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(3)), null);
			var instances = new InstanceSnapshot();
			// Callee allocates two instances, 10 + 20 bytes, through stack 2; Caller allocates 7
			// bytes as top frame through stack 1.
			instances.AddInstance(new TypeInstanceId(1), type, 10, InstanceState.Reachable, Stack(2), 0);
			instances.AddInstance(new TypeInstanceId(2), type, 20, InstanceState.Reachable, Stack(2), 0);
			instances.AddInstance(new TypeInstanceId(3), type, 7, InstanceState.Reachable, Stack(1), 0);
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null)) { PrimarySession = session };
			await comparison.CompareSnapshotsAsync(snapshot, snapshot, new OpInfoToken(CancellationToken.None));
			var filter = new TypeAndResourceFilter(true, false);

			var data = (await comparison.GetAllComparedAllocatorsAsync(FunctionVisibilityLevel.All, FunctionVisibilityLevel.All, true, false, filter).GetResultAsync()).Result;
			IDictionary<object, ComparedAllocator> allocators = data.RetrievedAllocatorsDictionary;
			// Current counts Caller with its callees, 7 + 10 + 20 = 37; Recursive counts only the
			// 7 bytes with Caller at the top.
			Assert.Equal(37, allocators[caller].CurrentStatistics.LiveBytesCount);
			Assert.Equal(7, allocators[caller].RecursiveStatistics.LiveBytesCount);
			// Callee's own allocations are its two instances, 10 + 20 = 30.
			Assert.Equal(30, allocators[callee].RecursiveStatistics.LiveBytesCount);
			// The declaring type of Caller sums the same 37 bytes as Caller.
			Assert.Equal(37, allocators[callerType].CurrentStatistics.LiveBytesCount);

			ComparedCallTree tree = (await comparison.GetComparedCallTreeAsync(caller, FunctionVisibilityLevel.All, filter, false, null).GetResultAsync()).Result;
			// Caller is the outermost frame, so its tree has no callers.
			Assert.Empty(tree.Callers);
			Assert.Same(callee, tree.Callees.Single().AllocatorsStack[0]);
			// The single callee entry holds the two instances allocated through stack 2.
			Assert.Equal(2, tree.Callees[0].CurrentStatistics.LiveInstancesCount);

			var details = (await comparison.GetFunctionDetailsAsync(filter, false, new List<IList<FunctionBase>> { new FunctionBase[] { caller } },
				new List<IList<FunctionBase>>(), null, IncludeAllocations.Direct, FunctionVisibilityLevel.All).GetResultAsync()).Result;
			// Direct only takes stacks whose top function is Caller: the 7 bytes of stack 1.
			Assert.Equal(7, details.Sum(d => d.LiveBytesCount));
		}

		[Fact]
		public void StackFunctionsMatchFromTheTopFunctionOrWithChildAnywhere()
		{
			CallStack stack = Stack(2);
			// Functions are listed from the top frame down: Callee, then Caller.
			Assert.True(process.MatchStackFunctions(new FunctionBase[] { callee, caller }, false, stack, IncludeAllocations.Direct, FunctionVisibilityLevel.All, FunctionVisibilityLevel.All));
			// Under Direct the list must start at the top frame, and Caller is not it.
			Assert.False(process.MatchStackFunctions(new FunctionBase[] { caller }, false, stack, IncludeAllocations.Direct, FunctionVisibilityLevel.All, FunctionVisibilityLevel.All));
			// Child lets the match start at a function below the top frame.
			Assert.True(process.MatchStackFunctions(new FunctionBase[] { caller }, false, stack, IncludeAllocations.Child, FunctionVisibilityLevel.All, FunctionVisibilityLevel.All));
			// A skipped-frames entry stands for at least one frame.
			Assert.True(process.MatchStackFunctions(new FunctionBase[] { SpecialFunction.SkippedFrames, caller }, false, stack, IncludeAllocations.Child, FunctionVisibilityLevel.All, FunctionVisibilityLevel.All));
			// Callee and Caller are adjacent, so a skipped-frames entry between them finds no
			// frame.
			Assert.False(process.MatchStackFunctions(new FunctionBase[] { callee, SpecialFunction.SkippedFrames, caller }, false, stack, IncludeAllocations.Direct, FunctionVisibilityLevel.All, FunctionVisibilityLevel.All));
		}
	}
}
