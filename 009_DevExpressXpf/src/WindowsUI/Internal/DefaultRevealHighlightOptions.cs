/*
 * Fixed reveal-highlight settings: a one-second pressed animation, a one-unit border, and radii of
 * 200 for hover and 75 for the border; MouseHitInfo uses BorderRadius.
 */
using System;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class DefaultRevealHighlightOptions {
        static TimeSpan pressedAnimationDuration = new TimeSpan(0, 0, 0, 1);
        static Thickness borderThickness = new Thickness(1, 1, 1, 1);
        public static TimeSpan PressedAnimationDuration { get { return pressedAnimationDuration; } }
        public static Thickness BorderThickness { get { return borderThickness; } }
        public static double HoverRadius { get { return 200; } }
        public static double BorderRadius { get { return 75; } }
    }
}
