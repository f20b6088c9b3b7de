using System.Collections.Generic;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Whether an allocation call stack of the process runs through a sequence of functions of the
    /// methods view (a function with its callers or callees).
    /// </summary>
    public partial class ProfiledProcess
    {
        /// <summary>
        /// Matches <paramref name="functions"/> (innermost first; a null or SkippedFrames entry stands
        /// for one or more hidden frames) against the frames of <paramref name="callStack"/> that are
        /// visible at <paramref name="framesVisibility"/>. With IncludeAllocations.Child the functions
        /// may stand anywhere in the stack; otherwise they must start at the top function (the
        /// innermost frame visible at <paramref name="topFunctionVisibility"/>). With
        /// <paramref name="isTruncated"/> the match must reach the outermost frame.
        /// </summary>
        public bool MatchStackFunctions(IList<FunctionBase> functions, bool isTruncated, CallStack callStack,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel topFunctionVisibility,
            FunctionVisibilityLevel framesVisibility)
        {
            if (callStack == null || functions == null || functions.Count == 0)
                return false;

            var frames = new List<FunctionBase>();
            int topIndex = -1;
            foreach (ICallStackFrame frame in callStack.GetCallStackFrames())
            {
                if (!ConstructedCallStack.IsVisible(frame.Function, framesVisibility))
                    continue;
                if (topIndex < 0 && ConstructedCallStack.IsVisible(frame.Function, topFunctionVisibility))
                    topIndex = frames.Count;
                frames.Add(frame.Function);
            }

            if (includeAllocations != IncludeAllocations.Child)
                return topIndex >= 0 && MatchFrom(functions, 0, frames, topIndex, isTruncated);

            for (int start = 0; start < frames.Count; start++)
            {
                if (MatchFrom(functions, 0, frames, start, isTruncated))
                    return true;
            }
            return false;
        }

        private static bool MatchFrom(IList<FunctionBase> functions, int f, List<FunctionBase> frames, int i, bool toEnd)
        {
            for (; f < functions.Count; f++)
            {
                FunctionBase function = functions[f];
                if (function == null || function.GL)
                {
                    // One or more hidden frames: the rest must match after at least one frame.
                    for (int next = i + 1; next <= frames.Count; next++)
                    {
                        if (MatchFrom(functions, f + 1, frames, next, toEnd))
                            return true;
                    }
                    return false;
                }
                if (i >= frames.Count || frames[i] != function)
                    return false;
                i++;
            }
            return !toEnd || i == frames.Count;
        }
    }
}
