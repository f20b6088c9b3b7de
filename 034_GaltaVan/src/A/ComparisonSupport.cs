using System;
using System.Collections.Generic;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace A
{
    /// <summary>
    /// Static methods for comparison support.
    /// </summary>
    internal static class ComparisonSupport
    {

        private static readonly GaltaVan.Diagnostics.ILogger s_logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("A.SCT");

        /// <summary>
        /// Returns whether a frame counts during matching. The truncated-function marker is always
        /// visible, and null is never visible.
        /// </summary>
        internal static bool IsFunctionVisible(FunctionBase function, FunctionVisibilityLevel visibilityLevel, bool checkSpecialFunction)
        {
            if (function == null)
                return false;

            if (function == SpecialFunction.TruncatedFunction)
                return true;

            if (checkSpecialFunction)
            {
                if (function is SpecialFunction)
                {
                    return !function.NT;
                }
            }

            switch (visibilityLevel)
            {
                case FunctionVisibilityLevel.Source:
                case FunctionVisibilityLevel.JustMyCode:
                    return function.SourceInfo != null;
                case FunctionVisibilityLevel.ExternalPublic:
                    return (function.SourceInfo != null) || function.IsExternallyVisible;
                default:
                    return !(function is SpecialFunction) || checkSpecialFunction;
            }
        }

        /// <summary>
        /// Searches frames in order for the function sequence in children. Frames hidden at
        /// displayLevel between matched functions are skipped. Returns the first frame and span of
        /// the match, for example start 2 and length 3 when the matched frames are 2 and 4. If
        /// nothing matches, it returns -1 and the requested output.
        /// </summary>
        internal static MatchedFrames MatchFrames(IList<FunctionBase> children, bool nearestMatch, CallStack callStack, IncludeAllocations output, FunctionVisibilityLevel visibilityLevel, FunctionVisibilityLevel displayLevel, TP trackersData)
        {
            int frameCount = callStack.P;
            uint[] frames = callStack.H();

            // The first function can only start in a frame that leaves room for the other
            // children. For example, with 5 frames and 2 children, frames 0 to 3 are checked.
            int checkFrames = frameCount - children.Count + 1;

            // Note that when childOutput is direct and we have already found a direct match, and direct matching
            // has just failed we should return false rather than trying to continue to match.
            // This is no problem though, even though the result is not the same as recursively continuing to look
            // for direct matches, cause the accumulation will take care of merging the partial results.

            IncludeAllocations tempOutput = IncludeAllocations.Direct;
            FunctionBase firstFunction = children[0];
            FunctionVisibilityLevel currentVisibilityLevel = visibilityLevel;
            for (int frame = 0; frame < checkFrames; ++frame)
            {
                FunctionBase function = trackersData.AT(frames[frame]).Function;
                if (IsFunctionVisible(function, currentVisibilityLevel, false))
                {
                    // found a match!
                    if (ReferenceEquals(function, firstFunction)) // skip first call, cause it has already been checked by a previous call.
                    {
                        // first function matched
                        int childIndex = 1; // we already know we've matched the first function
                        int match = frame + 1;

                        int matchLast = frame;
                        bool done = true;
                        // With nearestMatch set, matching continues after all children are
                        // matched. Any further visible frame then ends the attempt unmatched, so
                        // the sequence must reach the last visible frame.
                        while (match < frameCount && (childIndex < children.Count || nearestMatch))
                        {
                            function = trackersData.AT(frames[match]).Function;
                            if (IsFunctionVisible(function, displayLevel, false))
                            {
                                if (childIndex >= children.Count || children[childIndex] != function)
                                {
                                    done = false;
                                    break;
                                }

                                ++childIndex;
                                matchLast = match;
                            }
                            ++match;
                        }

                        if (done && childIndex >= children.Count)
                        {
                            return new MatchedFrames(frame, matchLast - frame + 1, tempOutput);
                        }
                    }
                    else if (output != IncludeAllocations.Child)
                    {
                        break;
                    }
                    else
                    {
                        tempOutput = IncludeAllocations.Child;
                    }
                }
                else
                {
                    // A hidden frame ends the search when output is None. Otherwise it marks a
                    // Direct result Indirect; a Child result stays Child.
                    if (output == IncludeAllocations.None)
                        break;

                    if (tempOutput == IncludeAllocations.Direct)
                        tempOutput = IncludeAllocations.Indirect;
                }
            }

            return new MatchedFrames(-1, 0, output);
        }

        /// <summary>
        /// Walks up from parent, matching children in order. Ancestors that are filtered or
        /// invisible are skipped only while the current child has NT set. Because of the check that
        /// follows, a child with NT set still fails once a visible ancestor is reached.
        /// </summary>
        internal static bool MatchesParentFunctions(IList<FunctionBase> children, CallTreeNode parent, FunctionVisibilityLevel visibilityLevel, ProfiledProcess process)
        {
            int childCount = children.Count;
            // Check that all our children (included filtered out functions) matches all the way up the parent.
            {
                VD<ICallStackFrame> items = process.GT;
                FunctionBase currentFunction = items[parent.K].Function;
                for (int i = 0; i < childCount; i++)
                {
                    FunctionBase childFunction = children[i];
                    bool checkFilteredFunction = childFunction.NT;
                    // Find a function in the stack that matches the childFunction...
                    while (currentFunction.NT || !IsFunctionVisible(currentFunction, visibilityLevel, true))
                    {
                        // Cannot match childFunction, cause ancestor function is filtered out.
                        if (!checkFilteredFunction)
                            return false;
                        if (parent.H.IsEmpty)
                            return false;
                        parent = process.ZT(parent.H);
                        currentFunction = items[parent.K].Function;
                    }

                    // Check for match!
                    if (checkFilteredFunction || !ReferenceEquals(currentFunction, childFunction))
                        return false;

                    if (!parent.H.IsEmpty)
                    {
                        parent = process.ZT(parent.H);
                        currentFunction = items[parent.K].Function;
                    }
                    else if (i == childCount - 1) // Last child
                        return true;
                    else
                        return false; // We couldn't find any match for child
                }
                return true;
            }
        }

        internal static MatchedFrames MatchFrames(IList<FunctionBase> children, bool nearestMatch, CallStack callStack, FunctionVisibilityLevel visibilityLevel, FunctionVisibilityLevel displayLevel, TP trackersData)
        {
            return MatchFrames(children, nearestMatch, callStack, 
                IncludeAllocations.Child, visibilityLevel, displayLevel, trackersData);
        }

        /// <summary>
        /// Like MatchFrames, but the first visible frame is taken as the callee. The sequence is
        /// matched only in later frames, and childFrame tracks the nearest visible frame before the
        /// match.
        /// </summary>
        internal static MatchedCalleeFrames MatchCalleeFrames(IList<FunctionBase> children, CallStack callStack, FunctionVisibilityLevel visibilityLevel, TP trackersData)
        {
            int frameCount = callStack.P;
            uint[] frames = callStack.H();

            int checkFrames = frameCount - children.Count + 1;

            FunctionBase firstFunction = children[0];
            int firstVisibleFrame = -1;
            int childFrame = -1;
            for (int frame = 0; frame < checkFrames; ++frame)
            {
                FunctionBase function = trackersData.AT(frames[frame]).Function;
                if (IsFunctionVisible(function, visibilityLevel, false))
                {
                    // found a match!
                    if (firstVisibleFrame < 0)
                        firstVisibleFrame = frame;

                    if (childFrame < 0)
                        childFrame = frame;
                    else if (ReferenceEquals(function, firstFunction)) // skip first call, cause it has already been checked by a previous call.
                    {
                        // first function matched
                        int childIndex = 1; // we already know we've matched the first function
                        int checkFrame = frame + 1;

                        int matchLast = frame;
                        bool done = true;
                        while (checkFrame < frameCount && childIndex < children.Count)
                        {
                            function = trackersData.AT(frames[checkFrame]).Function;
                            if (IsFunctionVisible(function, visibilityLevel, false))
                            {
                                if (childIndex >= children.Count || children[childIndex] != function)
                                {
                                    done = false;
                                    break;
                                }

                                ++childIndex;
                                matchLast = checkFrame;
                            }
                            ++checkFrame;
                        }

                        if (done && childIndex >= children.Count)
                        {
                            return new MatchedCalleeFrames(frame, matchLast - frame + 1,
                                firstVisibleFrame, childFrame);
                        }
                    }
                    else
                    {
                        childFrame = frame;
                    }
                }
            }

            return new MatchedCalleeFrames(-1, 0, -1, -1);
        }
    }
}
