using System;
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
	/// The call stack browsers (all call stacks, the call stacks of a type) list what the
	/// comparison gives for a filter: the live instances grouped by allocating stack and type.
	/// </summary>
	public class ComparedCallStacksTests
	{
		/// <summary>
		/// Bare session that serves only as the process owner.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
		}

		[Fact]
		public async Task LiveInstancesAreGroupedByTheirCutAllocationStackAndType()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			// Call stack 2 is frame Truncated called from call stack 1, frame Merged.
			process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.MergedFunction, 10), CallStackId.Empty);
			process.AddCallStack(new CallStackId(2), new CallStackFrame(SpecialFunction.TruncatedFunction, 20), new CallStackId(1));
			Func<uint, CallStack> stack = id => { var cs = new CallStack(process); cs.SetCallStackId(new CallStackId(id)); return cs; };

			var runtime = new ManagedRuntime(new Version(4, 0));
			var typeA = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var typeB = new RuntimeType(runtime, new RuntimeTypeId(2), new ManagedType(new ManagedTypeId(2)), null);
			var instances = new InstanceSnapshot();
			// Groups: typeA at stack 2 (10 + 20 bytes), typeB at stack 2 (5 bytes), typeA at stack
			// 1 (7 bytes).
			instances.AddInstance(new TypeInstanceId(1), typeA, 10, InstanceState.Reachable, stack(2), 0);
			instances.AddInstance(new TypeInstanceId(2), typeA, 20, InstanceState.Reachable, stack(2), 0);
			instances.AddInstance(new TypeInstanceId(3), typeB, 5, InstanceState.Reachable, stack(2), 0);
			instances.AddInstance(new TypeInstanceId(4), typeA, 7, InstanceState.Reachable, stack(1), 0);
			// An instance without an allocation stack falls in no group.
			instances.AddInstance(new TypeInstanceId(5), typeA, 9, InstanceState.Reachable, null, 0);
			ProcessSnapshotHeader snapshot = new SnapshotHeader(process.Session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			await comparison.CompareSnapshotsAsync(snapshot, snapshot, new OpInfoToken(CancellationToken.None));
			// True because some instances carry an allocation stack.
			Assert.True(comparison.HasInstanceCallStacks);

			IList<ComparedInstanceSetCallStack> all = await comparison.GetComparedCallStacksAsync(
				new TypeAndResourceFilter(true, false), 0, FunctionVisibilityLevel.All, new OpInfoToken(CancellationToken.None));
			// Sorted by bytes so the largest group, typeA at stack 2, comes first.
			ComparedTypeCallStack[] byStack = all.Cast<ComparedTypeCallStack>().OrderByDescending(s => s.LiveBytesCount).ToArray();
			Assert.Equal(3, byStack.Length);
			Assert.Same(typeA.ManagedType, byStack[0].Type);
			// The uncut stack keeps both frames, Truncated and Merged.
			Assert.Equal(2, byStack[0].CallStack.GetFrames().Length);
			// 10 + 20 = 30 bytes in 2 instances.
			Assert.Equal(30, byStack[0].LiveBytesCount);
			Assert.Equal(2, byStack[0].LiveInstancesCount);

			// Cut at its innermost frame, stack 2 stays apart from stack 1 (another function).
			IList<ComparedInstanceSetCallStack> cut = await comparison.GetComparedCallStacksAsync(
				new TypeAndResourceFilter(true, false), 1, FunctionVisibilityLevel.All, new OpInfoToken(CancellationToken.None));
			Assert.Equal(3, cut.Count);
			// The typeA pair of stack 2 now sits on a partial stack.
			Assert.Contains(cut, s => s.CallStack.IsPartial && s.LiveInstancesCount == 2);

			IList<ComparedInstanceSetCallStack> nativeOnly = await comparison.GetComparedCallStacksAsync(
				new TypeAndResourceFilter(false, true), 0, FunctionVisibilityLevel.All, new OpInfoToken(CancellationToken.None));
			// These instances give no group for this filter.
			Assert.Empty(nativeOnly);
		}

		[Fact]
		public void ATypeAllocatesThroughItsTopFunctionOrWithChildThroughItsCallees()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			var callerType = new ManagedType(new ManagedTypeId(1));
			var calleeType = new ManagedType(new ManagedTypeId(2));
			var caller = new ManagedMethod(1, null, 0, callerType, "Caller", null, null, true, null);
			var callee = new ManagedMethod(2, null, 0, calleeType, "Callee", null, null, true, null);
			// Call stack 2 allocates in Callee, called from Caller.
			process.AddCallStack(new CallStackId(1), new CallStackFrame(caller, 0), CallStackId.Empty);
			process.AddCallStack(new CallStackId(2), new CallStackFrame(callee, 0), new CallStackId(1));
			var callStack = new CallStack(process);
			callStack.SetCallStackId(new CallStackId(2));

			// Direct matches the type declaring the top function, Callee.
			Assert.True(process.CallStacksContainsType(callStack, calleeType, IncludeAllocations.Direct, FunctionVisibilityLevel.All));
			Assert.False(process.CallStacksContainsType(callStack, callerType, IncludeAllocations.Direct, FunctionVisibilityLevel.All));
			// Child also matches the type of a caller lower in the stack.
			Assert.True(process.CallStacksContainsType(callStack, callerType, IncludeAllocations.Child, FunctionVisibilityLevel.All));
		}
	}
}
