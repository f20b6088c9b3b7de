/*
 * Keeps a per-element queue so storyboards on one target run one after another; each
 * AnimationStoryboard made by CreateStoryboard shares this queue and target. CompleteStoryboard
 * and StopStoryboard first drop every pending entry but the head, then finish or stop that head.
 */
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class AnimationLayer {
        public AnimationLayer(FrameworkElement target) {
            Target = target;
            Storyboards = new Queue<AnimationStoryboard>();
        }
        public FrameworkElement Target { get; }
        public Queue<AnimationStoryboard> Storyboards { get; }
        public AnimationStoryboard CreateStoryboard() {
            return new AnimationStoryboard(this);
        }
        public void CompleteStoryboard() {
            AnimationStoryboard storyboard = SetupStoryboard();
            if(storyboard == null)
                return;
            storyboard.Complete();
        }
        public void StopStoryboard() {
            AnimationStoryboard storyboard = SetupStoryboard();
            if(storyboard == null)
                return;
            storyboard.Stop();
        }
        /// <summary>
        /// Leaves the head as the only queued entry and returns it, or null when the queue is
        /// empty.
        /// </summary>
        AnimationStoryboard SetupStoryboard() {
            if(Storyboards.Count == 0) return null;
            AnimationStoryboard storyboard = Storyboards.Dequeue();
            Storyboards.Clear();
            Storyboards.Enqueue(storyboard);
            return storyboard;
        }
    }
}
