/*
 * Predicate state for ShowCallStackInstances: an instance matches only when it has a call stack,
 * the target stack U is set, and Y.CallStacksEquals finds the two equal up to depth K at
 * visibility level b.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;

namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class CallStackMatcher
        {
            internal CallStackMatcher(ProfilerSession profilerComparison, CallStack newValue, int localDepth, FunctionVisibilityLevel visibilityLevel)
            {
                this.Y = profilerComparison;
                this.U = newValue;
                this.b = visibilityLevel;
                this.K = localDepth;
            }

            internal bool MatchesCallStack(TypeInstance instance)
            {
                var ownerStack = instance.CallStack;
                return ownerStack != null && this.U != null && this.Y.CallStacksEquals(this.U, ownerStack, this.K, this.b);
            }
        }
    }
}
