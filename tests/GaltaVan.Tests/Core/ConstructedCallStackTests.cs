using GaltaVan.Metadata;
using GaltaVan.Profiler;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Core
{
	public class ConstructedCallStackTests
	{
		private sealed class Session : ProfilerSession
		{
		}

		// Call stack 2 is frame B called from call stack 1, frame A.
		private static CallStack CreateCallStack(uint id)
		{
			// Each call builds a new process. The equality tests below therefore compare stacks
			// from separate process objects.
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.MergedFunction, 10), CallStackId.Empty);
			process.AddCallStack(new CallStackId(2), new CallStackFrame(SpecialFunction.TruncatedFunction, 20), new CallStackId(1));
			var callStack = new CallStack(process);
			callStack.SetCallStackId(new CallStackId(id));
			return callStack;
		}

		[Fact]
		public void FramesAreReadFromTheCallTreeInnermostFirstAndCutAtTheDepth()
		{
			ConstructedCallStack full = ConstructedCallStack.Create(CreateCallStack(2));
			ICallStackFrame[] frames = full.GetFrames();
			Assert.Equal(2, frames.Length);
			Assert.Same(SpecialFunction.TruncatedFunction, frames[0].Function);
			Assert.Equal(10, frames[1].LineNumber);
			Assert.False(full.IsPartial);

			// A depth of 1 keeps only the innermost frame and marks the stack partial, which makes
			// it unequal to the full stack.
			ConstructedCallStack cut = ConstructedCallStack.Create(CreateCallStack(2), 1);
			Assert.Single(cut.GetFrames());
			Assert.True(cut.IsPartial);
			Assert.NotEqual(full, cut);
		}

		[Fact]
		public void StacksWithTheSameFunctionsAreEqualKeys()
		{
			// Stacks with the same frames are equal and hash alike even across processes, so they
			// can serve as dictionary keys.
			Assert.Equal(ConstructedCallStack.Create(CreateCallStack(1)), ConstructedCallStack.Create(CreateCallStack(1)));
			Assert.Equal(ConstructedCallStack.Create(CreateCallStack(1)).GetHashCode(), ConstructedCallStack.Create(CreateCallStack(1)).GetHashCode());
			Assert.NotEqual(ConstructedCallStack.Create(CreateCallStack(1)), ConstructedCallStack.Create(CreateCallStack(2)));
			// A null call stack gives null rather than an empty stack.
			Assert.Null(ConstructedCallStack.Create(null));
		}
	}
}
