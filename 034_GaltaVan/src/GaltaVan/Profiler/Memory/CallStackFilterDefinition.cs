using System;
using System.Globalization;
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that keeps the instances allocated by one call stack, as the call stack
    /// browsers show it: cut at its depth, with the frames visible at its visibility level.
    /// </summary>
    public class CallStackFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly ConstructedCallStack m_callStack;
        private readonly FunctionVisibilityLevel m_visibilityLevel;

        public CallStackFilterDefinition(ProfilerComparison comparison, ConstructedCallStack callStack, FunctionVisibilityLevel visibilityLevel)
            : base(GetDisplayName(callStack))
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(callStack, nameof(callStack));
            this.m_callStack = callStack;
            this.m_visibilityLevel = visibilityLevel;
        }

        /// <summary>
        /// This runs in the base constructor call, before the body's null check, so it must accept
        /// a null stack itself. A null stack, no frames or a top frame without a function gives
        /// "?".
        /// </summary>
        private static string GetDisplayName(ConstructedCallStack callStack)
        {
            ICallStackFrame[] frames = callStack != null ? callStack.GetFrames() : new ICallStackFrame[0];
            string top = frames.Length > 0 && frames[0].Function != null ? frames[0].Function.ToString() : "?";
            return string.Format(CultureInfo.CurrentCulture, "Allocations by call stack '{0}'", top);
        }

        /// <summary>
        /// A call stack only has meaning within the session it came from.
        /// </summary>
        public override bool IsSessionSpecific
        {
            get { return true; }
        }

        /// <summary>
        /// Unlike the assembly filter, this always yields a filter. A stack from another session
        /// simply matches nothing.
        /// </summary>
        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var otherDefinition = (CallStackFilterDefinition)other;
            return this.m_callStack.Equals(otherDefinition.m_callStack) && this.m_visibilityLevel == otherDefinition.m_visibilityLevel;
        }

        /// <summary>
        /// Only the call stack is hashed. Definitions that differ only in visibility level collide
        /// but are unequal.
        /// </summary>
        protected override int GetHashCodeNoBase()
        {
            return this.m_callStack.GetHashCode();
        }

        private sealed class Filter : TypeInstancesFilter
        {
            private readonly CallStackFilterDefinition definition;
            private readonly int depth;

            internal Filter(CallStackFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                this.definition = definition;
                // A stack that wasn't cut is compared whole.
                this.depth = definition.m_callStack.IsPartial ? definition.m_callStack.GetFrames().Length : 0;
            }

            /// <summary>
            /// Each candidate is rebuilt at the definition's depth and visibility level, so Equals
            /// compares stacks shaped the same way. For example, a partial stack of 5 frames is
            /// compared with each candidate's top 5 frames. This builds one ConstructedCallStack
            /// per call.
            /// </summary>
            public override bool IsCallStackIncluded(CallStack callStack)
            {
                return this.definition.m_callStack.Equals(
                    ConstructedCallStack.Create(callStack, this.depth, this.definition.m_visibilityLevel, false));
            }

            public override bool IsAnyCallStackIncluded
            {
                get { return true; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                return false;
            }
        }
    }
}
