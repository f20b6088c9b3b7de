/*
 * Builds the storyboards for a submenu flyout. Opening makes the content visible at once and
 * slides it in horizontally from one content width off to the side, closing fades it out, and
 * moving has no animation. The slide targets a TranslateTransform on the flyout's child container.
 * GetMoveTransform installs that transform and registers it under TranslateName in the flyout's
 * name scope, so the storyboard can resolve it by name.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using DevExpress.Xpf.Editors.Flyout.Native;

    public class HamburgerSubMenuFlyoutAnimator : FlyoutAnimatorBase {
        const string TranslateName = "FlyoutChildTranslateName";

        public override Storyboard GetOpenAnimation(FlyoutBase flyout, Point offset) {
            TranslateTransform move = GetMoveTransform(flyout);
            // Without a child container there is nothing to slide, and no open storyboard is
            // returned.
            if(move == null) return null;

            Storyboard sb = new Storyboard();
            double contentWidth = GetContentWidth(flyout.RenderGrid, flyout.Content as FrameworkElement);
            // A zero width leaves only the opacity step, so the flyout appears without sliding.
            if(contentWidth > 0D) {
                DoubleAnimation daXMove = new DoubleAnimation() {
                    From = -contentWidth,
                    To = 0d,
                    Duration = flyout.AnimationDuration,
                    EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 4 },
                };
                // Under right-to-left flow the content slides in from the right instead.
                if(flyout.FlowDirection == FlowDirection.RightToLeft) daXMove.From = contentWidth;
                Storyboard.SetTargetProperty(daXMove, new PropertyPath(TranslateTransform.XProperty));
                Storyboard.SetTargetName(daXMove, TranslateName);
                sb.Children.Add(daXMove);
            }

            // A zero-length keyframe makes the render grid fully opaque as soon as opening starts,
            // even after a close animation has faded it to 0; inserting at index 0 puts it ahead
            // of the slide.
            DoubleAnimationUsingKeyFrames daOpacity = new DoubleAnimationUsingKeyFrames() {
                Duration = new Duration(TimeSpan.FromMilliseconds(0))
            };
            daOpacity.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0)));
            sb.Children.Insert(0, daOpacity);
            Storyboard.SetTarget(daOpacity, flyout.RenderGrid);
            Storyboard.SetTargetProperty(daOpacity, new PropertyPath(Control.OpacityProperty));
            return sb;
        }
        public override Storyboard GetCloseAnimation(FlyoutBase flyout) {
            Duration duration = flyout.AnimationDuration;            

            // Durations whose Milliseconds value exceeds 120 are cut to 120 ms for the fade.
            if(duration.TimeSpan.Milliseconds > 120)
                duration = new Duration(TimeSpan.FromMilliseconds(120));
               
            Timeline da = new DoubleAnimation() {
                From = 1d,
                To = 0d,
                Duration = duration
            };
            Storyboard sb = new Storyboard();
            sb.Children.Add(da);
            Storyboard.SetTarget(da, flyout.RenderGrid);
            Storyboard.SetTargetProperty(da, new PropertyPath(Control.OpacityProperty));
            return sb;
        }
        public override Storyboard GetMoveAnimation(FlyoutBase flyout, Point from, Point to) {
            // Returning null means flyout moves are not animated.
            return null;
        }

        double GetContentWidth(FrameworkElement contentContainer, FrameworkElement content) {
            // An explicit container Width takes precedence; when it is NaN the rendered
            // ActualWidth is used.
            double result = Double.IsNaN(contentContainer.Width) ? contentContainer.ActualWidth : contentContainer.Width;
            if(content == null) return result;

            double width = 0;
            width = Math.Max(width, Double.IsNaN(content.Width) ? 0 : content.Width);
            width = Math.Max(width, Double.IsNaN(content.MinWidth) ? 0 : content.MinWidth);
            // The larger of the container and content widths wins, and NaN sizes count as 0:
            // ActualWidth 200 with a content MinWidth of 250 gives 250.
            return Math.Max(width, result);
        }
        TranslateTransform GetMoveTransform(FlyoutBase flyout) {
            if(flyout.ChildContainer == null) return null;

            var transform = flyout.ChildContainer.RenderTransform as TranslateTransform;
            // An existing TranslateTransform is reused without registering its name again.
            if(transform == null) {
                transform = new TranslateTransform();

                INameScope nameScope = NameScope.GetNameScope(flyout);
                // Creates a name scope on the flyout when it has none, so the name can be
                // registered there.
                if(nameScope == null) {
                    nameScope = new NameScope();
                    NameScope.SetNameScope(flyout, nameScope);
                }
                // Removes a name left by an earlier transform first, because registering the same
                // name twice in one scope throws.
                if(nameScope.FindName(TranslateName) != null) nameScope.UnregisterName(TranslateName);
                flyout.RegisterName(TranslateName, transform);
                flyout.ChildContainer.RenderTransform = transform;
            }
            return transform;
        }
    }
}
