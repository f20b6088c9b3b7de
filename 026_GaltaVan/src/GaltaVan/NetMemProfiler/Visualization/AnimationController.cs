/*
 * Declares the members a concrete animation driver must supply: begin and end calls, a finished
 * callback, stopping, an IsAnimating flag and a factory for clocks of a given duration. The base
 * class only owns the AnimationStarting and AnimationFinished events. Subclasses raise them
 * through the protected On methods, and nothing is raised when no handler is attached.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class AnimationController
    {
        protected AnimationController()
        {
        }

        public event EventHandler AnimationStarting;

        public event EventHandler AnimationFinished;

        public abstract void BeginAnimations();

        public abstract IGraphAnimationClock CreateAnimationClock(TimeSpan duration);

        public abstract void EndAnimations(AnimationFinishedCallback finishedCallback);

        public abstract bool IsAnimating { get; }

        public abstract void StopAnimation();

        protected virtual void OnAnimationFinished(EventArgs e)
        {
            if (AnimationFinished != null)
                AnimationFinished(this, e);
        }

        protected virtual void OnAnimationStarting(EventArgs e)
        {
            if (AnimationStarting != null)
                AnimationStarting(this, e);
        }
    }
}
