/*
 * Wraps a WPF Storyboard of gradient-stop animations that takes turns with its siblings through
 * the layer's shared queue. Callers add animations with AnimateGradientColor or
 * AnimateGradientOffset and then call Start; only the queue head plays, and when it completes,
 * OnCompleted removes it and begins the next one. Stop and Complete act on the head, either ending
 * it early or letting it finish at double speed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class AnimationStoryboard {
        readonly AnimationLayer layer;
        public AnimationStoryboard(AnimationLayer layer) {
            this.layer = layer;
            Storyboard = new Storyboard();
        }
        Queue<AnimationStoryboard> Storyboards { get { return layer.Storyboards; } }
        FrameworkElement Target { get { return layer.Target; } }
        Storyboard Storyboard { get; }
        /// <summary>
        /// True once the storyboard has reached its end on Target; a null progress counts as
        /// unfinished.
        /// </summary>
        bool ShouldComplete {
            get {
                double? progress = Storyboard.GetCurrentProgress(Target);
                return progress.HasValue && Math.Abs(progress.Value - 1.0) < double.Epsilon;
            }
        }
        public void Start() {
            Storyboard.Completed += OnCompleted;
            Storyboards.Enqueue(this);
            // Begins at once only when this is the sole entry; otherwise it waits until the
            // entries ahead of it complete.
            if(Storyboards.Count == 1)
                BeginCore();
        }
        public void Stop() {
            if(Storyboards.Count == 0) return;
            // An already finished head is just removed, and the next entry begins if exactly one
            // remains.
            if(ShouldComplete) {
                Storyboards.Dequeue();
                if(Storyboards.Count == 1)
                    Storyboards.Peek().BeginCore();
                return;
            }
            Storyboards.Dequeue();
            // Halting and unhooking happen only when at most one entry remains after the removal.
            if(Storyboards.Count <= 1) {
                Storyboard.Stop(Target);
                Storyboard.Completed -= OnCompleted;
            }
        }
        public void Complete() {
            if(Storyboards.Count == 0) return;
            if(ShouldComplete) {
                Storyboards.Dequeue();
                if(Storyboards.Count == 1)
                    Storyboards.Peek().BeginCore();
                return;
            }
            // An unfinished storyboard stays queued and plays its remaining time at twice the
            // speed; OnCompleted then removes it.
            Storyboard.SetSpeedRatio(Target, 2.0);
        }
        public void AnimateGradientColor(string targetName, Color to, TimeSpan beginTime, TimeSpan duration) {
            AddAnimation(
                CreateColorAnimation(to, beginTime, duration),
                targetName,
                GradientStop.ColorProperty);
        }
        public void AnimateGradientOffset(string targetName, double to, TimeSpan beginTime, TimeSpan duration) {
            AddAnimation(
                CreateDoubleAnimation(to, beginTime, duration),
                targetName,
                GradientStop.OffsetProperty);
        }
        /// <summary>
        /// A single linear key frame at the end time moves the property from its current value to
        /// the given value over duration, after a delay of beginTime.
        /// </summary>
        DoubleAnimationUsingKeyFrames CreateDoubleAnimation(double to, TimeSpan beginTime, TimeSpan duration) {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(to, KeyTime.FromTimeSpan(duration)));
            animation.BeginTime = beginTime;
            animation.Duration = new Duration(duration);
            return animation;
        }
        ColorAnimationUsingKeyFrames CreateColorAnimation(Color to, TimeSpan beginTime, TimeSpan duration) {
            ColorAnimationUsingKeyFrames animation = new ColorAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new LinearColorKeyFrame(to, KeyTime.FromTimeSpan(duration)));
            animation.BeginTime = beginTime;
            animation.Duration = new Duration(duration);
            return animation;
        }
        /// <summary>
        /// The target is given by name, so it is looked up in Target's name scope when the
        /// storyboard begins.
        /// </summary>
        void AddAnimation(Timeline currentAnimation, string targetName, DependencyProperty property) {
            Storyboard.Children.Add(currentAnimation);
            Storyboard.SetTargetName(currentAnimation, targetName);
            Storyboard.SetTargetProperty(currentAnimation, new PropertyPath(property));
        }
        /// <summary>
        /// Removes the finished head. The next storyboard starts when any entry remains.
        /// </summary>
        void OnCompleted(object sender, EventArgs e) {
            if(Storyboards.Count == 0)
                return;
            Storyboards.Dequeue();
            if(Storyboards.Count > 0)
                Storyboards.Peek().BeginCore();
        }
        void BeginCore() {
            // Beginning as controllable on Target is what lets Stop, SetSpeedRatio and
            // GetCurrentProgress act on it later; SnapshotAndReplace takes over from animations
            // already running on the same properties.
            Storyboard.Begin(Target, HandoffBehavior.SnapshotAndReplace, true);
        }
    }
}
