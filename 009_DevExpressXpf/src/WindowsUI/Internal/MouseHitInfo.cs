/*
 * Gathers, for the current mouse position, the reveal-highlight behaviors of a panel's children
 * that lie near the pointer, and picks the one directly under it. Create finds the active mouse
 * source, builds a square of BorderRadius around the pointer clipped to the panel, and hands it to
 * CalculateProperties, which keeps visible children whose bounds meet that square. The child under
 * the pointer is found by a visual hit test whose filter callback sets the shared isMouseOver
 * flag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class MouseHitInfo {
        int primaryIndex = -1;
        bool isMouseOver = false;
        public static MouseHitInfo Create(UIElement panel, IList<RevealHighlightBehavior> childBehaviors) {
            // Returns null when there are no behaviors, no active mouse source, or a root visual
            // that is not a UIElement.
            if(childBehaviors == null || childBehaviors.Count == 0)
                return null;
            PresentationSource presentationSource = Mouse.PrimaryDevice.ActiveSource;
            if(presentationSource == null)
                return null;
            UIElement visual = presentationSource.RootVisual as UIElement;
            if(visual == null)
                return null;
            Point panelMousePosition = Mouse.GetPosition(panel);
            MouseHitInfo hitInfo = new MouseHitInfo(Mouse.GetPosition(visual));
            Rect revealRect = CreateRectByRing(panelMousePosition, panel.RenderSize, DefaultRevealHighlightOptions.BorderRadius);
            hitInfo.CalculateProperties(panel, childBehaviors, panelMousePosition, revealRect);
            return hitInfo;
        }
        /// <summary>
        /// Example: center (30, 40), panel 200 by 100, radius 75 gives corners (-45, -35) and (105,
        /// 115), clipped to (0, 0) and (105, 100).
        /// </summary>
        public static Rect CreateRectByRing(Point center, Size size, double radius) {
            double x1 = center.X - radius;
            double y1 = center.Y - radius;
            double x2 = center.X + radius;
            double y2 = center.Y + radius;
            if(x1 < 0)
                x1 = 0;
            if(x2 > size.Width)
                x2 = x2 - (x2 - size.Width);
            if(y1 < 0)
                y1 = 0;
            if(y2 > size.Height)
                y2 = y2 - (y2 - size.Height);
            return new Rect(new Point(x1, y1), new Point(x2, y2));
        }
        public MouseHitInfo(Point absolutePosition) {
            AbsolutePosition = absolutePosition;
            Behaviors = new List<RevealHighlightBehavior>();
        }
        public Point AbsolutePosition { get; }
        public List<RevealHighlightBehavior> Behaviors { get; }
        public RevealHighlightBehavior PrimaryBehavior {
            get {
                // Null when no kept child is under the pointer.
                if(primaryIndex < 0) return null;
                return Behaviors[primaryIndex];
            }
        }
        public void CalculateProperties(UIElement panel, IEnumerable<RevealHighlightBehavior> childBehaviors, Point panelMousePosition, Rect revealRect) {
            foreach(RevealHighlightBehavior behavior in childBehaviors) {
                FrameworkElement child = behavior.AssociatedObject;
                if(!IsVisible(child))
                    continue;
                if(!GetBehaviorRect(panel, child).IntersectsWith(revealRect))
                    continue;
                Behaviors.Add(behavior);
                // If several kept children are under the pointer, the last one in childBehaviors
                // becomes primary.
                if(IsMouseOver(panel, child, panelMousePosition))
                    primaryIndex = Behaviors.Count - 1;
            }
        }
        public virtual Rect GetBehaviorRect(UIElement panel, UIElement child) {
            // The child's top-left corner in panel coordinates plus its render size.
            return new Rect(child.TranslatePoint(new Point(), panel), child.RenderSize);
        }
        public virtual bool IsVisible(UIElement target) {
            return target != null && target.IsHitTestVisible && target.IsVisible && target.Opacity != 0;
        }
        protected virtual bool IsMouseOver(UIElement panel, FrameworkElement childObject, Point hitPoint) {
            // Reset before each test because FilterCallback sets it during the hit-test walk.
            isMouseOver = false;
            VisualTreeHelper.HitTest(panel, (target) => { return FilterCallback(target, childObject); }, (result) => HitTestResultBehavior.Continue, new PointHitTestParameters(hitPoint));
            return isMouseOver;
        }
        HitTestFilterBehavior FilterCallback(DependencyObject target, FrameworkElement childObject) {
            UIElement child = target as UIElement;
            // Visuals that are not UIElements, and collapsed ones, are skipped together with their
            // subtrees.
            if(child == null || child.Visibility == Visibility.Collapsed) return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            if(child == childObject) {
                isMouseOver = true;
                return HitTestFilterBehavior.Stop;
            }
            return HitTestFilterBehavior.Continue;
        }
    }
}
