using System;
using System.Collections.Generic;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The frames of a call stack as shown and compared: the frames of the functions visible at a
    /// level, cut at a depth. Two constructed call stacks with the same functions are equal, so
    /// stacks that become equal once cut are merged when used as keys. A stack used as a key is
    /// made read-only first (MakeReadOnly); a writable one can be refilled (Refill) for the next one.
    /// </summary>
    public sealed class ConstructedCallStack : IEquatable<ConstructedCallStack>
    {
        private static readonly ICallStackFrame[] NoFrames = new ICallStackFrame[0];

        private ICallStackFrame[] frames = NoFrames;
        private bool isPartial;
        private bool isReadOnly;

        public ConstructedCallStack()
        {
        }

        public static ConstructedCallStack Create(CallStack callStack)
        {
            return Create(callStack, int.MaxValue);
        }

        public static ConstructedCallStack Create(CallStack callStack, int maxDepth)
        {
            return Create(callStack, maxDepth, FunctionVisibilityLevel.All, false);
        }

        /// <summary>
        /// Null for a null call stack.
        /// </summary>
        public static ConstructedCallStack Create(CallStack callStack, int maxDepth, FunctionVisibilityLevel visibilityLevel, bool includeSkippedFrames)
        {
            if (callStack == null)
                return null;

            ConstructedCallStack constructedCallStack = new ConstructedCallStack();
            constructedCallStack.Refill(callStack, maxDepth, visibilityLevel, visibilityLevel, includeSkippedFrames);
            constructedCallStack.isReadOnly = true;
            return constructedCallStack;
        }

        /// <summary>
        /// Whether frames were cut away at the depth.
        /// </summary>
        public bool IsPartial
        {
            get { return isPartial; }
        }

        /// <summary>
        /// The frames, the innermost (allocating) one first.
        /// </summary>
        public ICallStackFrame[] GetFrames()
        {
            return (ICallStackFrame[])frames.Clone();
        }

        /// <summary>
        /// Refills this stack from the frames of callStack. A frame is kept when its function is
        /// visible at both levels; with includeSkippedFrames each run of left-out frames is kept
        /// as one frame of SpecialFunction.SkippedFrames. At most maxDepth frames are kept; a depth
        /// of 0 keeps them all (see IComparedCallStackBrowser.StackDepth).
        /// </summary>
        internal void Refill(CallStack callStack, int maxDepth, FunctionVisibilityLevel visibilityLevel, FunctionVisibilityLevel displayLevel, bool includeSkippedFrames)
        {
            if (isReadOnly)
                throw new InvalidOperationException("The call stack is read-only.");

            if (maxDepth <= 0)
                maxDepth = int.MaxValue;

            ICallStackFrame[] allFrames = callStack.GetCallStackFrames();
            List<ICallStackFrame> kept = new List<ICallStackFrame>(Math.Min(allFrames.Length, maxDepth));
            bool partial = false;
            bool skipping = false;
            foreach (ICallStackFrame frame in allFrames)
            {
                if (!IsVisible(frame.Function, visibilityLevel) || !IsVisible(frame.Function, displayLevel))
                {
                    skipping = true;
                    continue;
                }

                if (skipping && includeSkippedFrames && kept.Count > 0)
                    kept.Add(new CallStackFrame(SpecialFunction.SkippedFrames, 0));
                skipping = false;

                if (kept.Count >= maxDepth)
                {
                    partial = true;
                    break;
                }
                kept.Add(frame);
            }

            if (kept.Count > maxDepth)
            {
                kept.RemoveRange(maxDepth, kept.Count - maxDepth);
                partial = true;
            }

            this.frames = kept.ToArray();
            this.isPartial = partial;
        }

        /// <summary>
        /// A read-only copy, or this stack when it is read-only already.
        /// </summary>
        public ConstructedCallStack MakeReadOnly()
        {
            if (isReadOnly)
                return this;

            ConstructedCallStack copy = new ConstructedCallStack();
            copy.frames = this.frames;
            copy.isPartial = this.isPartial;
            copy.isReadOnly = true;
            return copy;
        }

        /// <summary>
        /// Whether callStack, from its frame at startFrame on, holds the frames of this stack in
        /// order; the frames that this stack left out (hidden at its level) may come between them.
        /// </summary>
        public bool Matches(CallStack callStack, int startFrame)
        {
            if (callStack == null)
                return false;

            ICallStackFrame[] allFrames = callStack.GetCallStackFrames();
            int next = startFrame;
            foreach (ICallStackFrame frame in frames)
            {
                if (frame.Function == SpecialFunction.SkippedFrames)
                    continue;

                while (next < allFrames.Length && !ReferenceEquals(allFrames[next].Function, frame.Function))
                    next++;
                if (next >= allFrames.Length)
                    return false;
                next++;
            }
            return true;
        }

        internal static bool IsVisible(FunctionBase function, FunctionVisibilityLevel level)
        {
            if (function == null)
                return false;

            switch (level)
            {
                case FunctionVisibilityLevel.Source:
                case FunctionVisibilityLevel.JustMyCode:
                    return function.SourceInfo != null;
                case FunctionVisibilityLevel.ExternalPublic:
                    return function.SourceInfo != null || function.IsExternallyVisible;
                default:
                    return true;
            }
        }

        public bool Equals(ConstructedCallStack other)
        {
            if (ReferenceEquals(other, this))
                return true;
            if (other == null || other.isPartial != isPartial || other.frames.Length != frames.Length)
                return false;

            for (int i = 0; i < frames.Length; i++)
            {
                if (!ReferenceEquals(frames[i].Function, other.frames[i].Function))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConstructedCallStack);
        }

        public override int GetHashCode()
        {
            int hash = isPartial ? 1 : 0;
            foreach (ICallStackFrame frame in frames)
                hash = hash * 31 + (frame.Function != null ? frame.Function.GetHashCode() : 0);
            return hash;
        }
    }
}
