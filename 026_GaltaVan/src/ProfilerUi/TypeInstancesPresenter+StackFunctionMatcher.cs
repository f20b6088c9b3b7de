/*
 * Predicate for ShowFunctionInstances: an instance without a call stack never matches; otherwise
 * b's M decides through MatchStackFunctions, using the stored functions, flags and visibility
 * range.
 */
using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;
namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
	{
		private sealed partial class StackFunctionMatcher
		{
            internal StackFunctionMatcher()
			{
			}

			public bool MatchesStack(TypeInstance instance)
		 	{
				var callStack = instance.CallStack;
                return callStack != null && ((BrowserBase)this.b).M.MatchStackFunctions(T, n, callStack, J, c, a);
		 	}
		}
	}
}
