using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Whether an allocation call stack of the process was made by an assembly, namespace, type or
    /// module. With IncludeAllocations.Child any frame counts (the allocations of the callees are
    /// included); otherwise only the top function does: the innermost frame whose function is
    /// visible at the top function visibility.
    /// </summary>
    public partial class ProfiledProcess
    {
        public bool CallStackContainsAssembly(CallStack callStack, ManagedAssembly assembly,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility)
        {
            return CallStackContains(callStack, f => FunctionHelper.GetAssemblyFromFunction(f) == assembly,
                includeAllocations, topFunctionVisibility);
        }

        public bool CallStacksContainsNamespace(CallStack callStack, ManagedAssembly assembly, string @namespace,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility)
        {
            return CallStackContains(callStack, f =>
            {
                ManagedType type = GetDeclaringType(f);
                return type != null && type.Assembly == assembly && type.Namespace == @namespace;
            }, includeAllocations, topFunctionVisibility);
        }

        public bool CallStacksContainsType(CallStack callStack, ManagedType type,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility)
        {
            return CallStackContains(callStack, f => GetDeclaringType(f) == type, includeAllocations, topFunctionVisibility);
        }

        public bool CallStacksContainsModule(CallStack callStack, UnmanagedModule module,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility)
        {
            return CallStackContains(callStack, f => f.Module == module, includeAllocations, topFunctionVisibility);
        }

        /// <summary>
        /// The first frame of the process's call stacks that calls <paramref name="function"/>,
        /// or null when no call stack holds it.
        /// </summary>
        public ICallStackFrame GetCallStackFrameFromFunction(FunctionBase function)
        {
            lock (this.callTree)
            {
                return this.frames.Find(f => f.Function == function);
            }
        }

        private static ManagedType GetDeclaringType(FunctionBase function)
        {
            if (function is ManagedMethod method)
                return method.DeclaringType;
            if (function is TypeFunction typeFunction)
                return typeFunction.Type;
            return null;
        }

        private static bool CallStackContains(CallStack callStack, Predicate<FunctionBase> match,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility)
        {
            if (callStack == null)
                return false;

            foreach (ICallStackFrame frame in callStack.GetCallStackFrames())
            {
                if (includeAllocations == IncludeAllocations.Child)
                {
                    if (frame.Function != null && match(frame.Function))
                        return true;
                }
                else if (ConstructedCallStack.IsVisible(frame.Function, topFunctionVisibility))
                {
                    return match(frame.Function);
                }
            }
            return false;
        }
    }
}
