/*
 * Builds WPF storyboards that animate a SplitView pane between its display states.
 * GetAnimationStoryboard filters out cases needing no animation, then GetAnimationStoryboardCore
 * matches the exact from/to pair. It builds keyframe animations on X of the elements named
 * PaneTransform and PaneClipRectangleTransform, or on the view's ActualOpenPaneWidth. Key frame
 * positions come from target.TemplateSettings, so those values must be up to date before a
 * storyboard is requested. A null result means no animation.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DevExpress.Xpf.WindowsUI.Internal
{
	public class SplitViewAnimationBuilder
	{
		public virtual Storyboard GetAnimationStoryboard(SplitViewState fromState, SplitViewState toState, SplitView target)
		{
			// Returns null when the state is unchanged, there is no target, or settings exist with
			// both durations at zero. If only one duration is zero, that direction still gets a
			// storyboard; its frames land at time zero.
			if (fromState == toState || target == null || (target.AnimationSettings != null && target.AnimationSettings.PaneCloseAnimationDuration == 0 && target.AnimationSettings.PaneOpenAnimationDuration == 0))
				return null;
			return GetAnimationStoryboardCore(fromState, toState, target);
		}
		protected Storyboard GetAnimationStoryboardCore(SplitViewState fromState, SplitViewState toState, SplitView target)
		{
			// Durations are milliseconds, because the key frame helpers pass them to
			// TimeSpan.FromMilliseconds. Without settings, opening takes 350 and closing takes
			// 120.
			double openAnimDuration = target.AnimationSettings == null ? 350 : target.AnimationSettings.PaneOpenAnimationDuration;
			double closeAnimDuration = target.AnimationSettings == null ? 120 : target.AnimationSettings.PaneCloseAnimationDuration;

			Timeline doubleKeyFrameAnimation;
			// Worked example with OpenPaneWidth 320: PaneTransform.X jumps to -320 at 0 ms and
			// eases to 0 by 350 ms. Over the same time the clip transform moves from 320 to 0, the
			// mirror image. Right-side opening swaps the two start values.
			if (fromState == SplitViewState.Hidden && toState == SplitViewState.OpenOverlayLeft)
			{

				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.NegativeOpenPaneWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.OpenPaneWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				return storyboard;
			}
			// Both frames sit at time zero with no spline, so the values are set at once, not
			// animated.
			if (fromState == SplitViewState.Hidden && toState == SplitViewState.ClosedCompactLeft)
			{
				var storyboard = new Storyboard();

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, 0)
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				return storyboard;
			}
			if (fromState == SplitViewState.Hidden && toState == SplitViewState.OpenOverlayRight)
			{
				var storyboard = new Storyboard();

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.OpenPaneWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.NegativeOpenPaneWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				return storyboard;
			}

			// Only the clip moves here. With open 320 and compact 48, X starts at -272 and eases
			// to 0. The right-side version starts at +272 instead.
			if (fromState == SplitViewState.ClosedCompactLeft && toState == SplitViewState.OpenCompactOverlayLeft)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}
			if (fromState == SplitViewState.ClosedCompactRight && toState == SplitViewState.OpenCompactOverlayRight)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.OpenPaneWidthMinusCompactWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}

			// Closing frames have no starting frame, so each animation runs from the property's
			// current value to 0 over closeAnimDuration. The close spline's first control point is
			// 0.3 rather than the opening 0.1.
			if (fromState == SplitViewState.OpenOverlayLeft && toState == SplitViewState.Hidden)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneTransform", "X", new DoubleKeyFrame[] {
					CreateSplineDoubleKeyFrame(closeAnimDuration, 0, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateSplineDoubleKeyFrame(closeAnimDuration, 0, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				return storyboard;
			}
			if (fromState == SplitViewState.OpenOverlayRight && toState == SplitViewState.Hidden)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneTransform", "X", new DoubleKeyFrame[] {
					CreateSplineDoubleKeyFrame(closeAnimDuration, 0, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateSplineDoubleKeyFrame(closeAnimDuration, 0, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);

				return storyboard;
			}
			// Reverse of the compact opening: the clip snaps to 0, then eases out to minus (open -
			// compact), e.g. -272 for 320/48.
			if (fromState == SplitViewState.OpenCompactOverlayLeft && toState == SplitViewState.ClosedCompactLeft)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, 0),
					CreateSplineDoubleKeyFrame(closeAnimDuration, target.TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}
			if (fromState == SplitViewState.OpenInlineLeft && toState == SplitViewState.ClosedCompactLeft)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, 0),
					CreateSplineDoubleKeyFrame(closeAnimDuration, target.TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}
			// Two animations run together. With open 320 and compact 48, the clip X moves from
			// -272 to 0, while the view's own ActualOpenPaneWidth holds 48 from 0.1 ms and eases
			// to 320. CompactPaneGridLength.Value supplies the start width.
			if (fromState == SplitViewState.ClosedCompactLeft && toState == SplitViewState.OpenInlineLeft)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, target.TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth),
					CreateSplineDoubleKeyFrame(openAnimDuration, 0, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation(target, "ActualOpenPaneWidth", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0.1, target.TemplateSettings.CompactPaneGridLength.Value),
					CreateSplineDoubleKeyFrame(openAnimDuration, target.TemplateSettings.OpenPaneWidth, 0.1, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}
			if (fromState == SplitViewState.OpenCompactOverlayRight && toState == SplitViewState.ClosedCompactRight)
			{
				var storyboard = new Storyboard();
				doubleKeyFrameAnimation = CreateDoubleKeyFrameAnimation("PaneClipRectangleTransform", "X", new DoubleKeyFrame[] {
					CreateDescreteObjectKeyFrame(0, 0),
					CreateSplineDoubleKeyFrame(closeAnimDuration, target.TemplateSettings.OpenPaneWidthMinusCompactWidth, 0.3, 0.9, 0.2, 1),
				});
				storyboard.Children.Add(doubleKeyFrameAnimation);
				return storyboard;
			}
			// Pairs not listed above get no animation, the same null result as the early exit.
			return null;
		}

		/// <summary>
		/// Targets an object directly, for properties on the SplitView itself rather than a named
		/// template part.
		/// </summary>
		static Timeline CreateDoubleKeyFrameAnimation(DependencyObject target, string targetProperty, params DoubleKeyFrame[] keyFrames)
		{
			return CreateDoubleKeyFrameAnimation(target, null, targetProperty, keyFrames);
		}
		/// <summary>
		/// Targets by name. The name is looked up in a name scope when the storyboard begins, so
		/// PaneTransform and PaneClipRectangleTransform must exist there.
		/// </summary>
		static Timeline CreateDoubleKeyFrameAnimation(string targetName, string targetProperty, params DoubleKeyFrame[] keyFrames)
		{
			return CreateDoubleKeyFrameAnimation(null, targetName, targetProperty, keyFrames);
		}
		static Timeline CreateDoubleKeyFrameAnimation(DependencyObject target, string targetName, string targetProperty, params DoubleKeyFrame[] keyFrames)
		{
			// FillBehavior.Stop means the final value is not held once the timeline ends. The
			// property drops back to its unanimated value, so the target state itself must already
			// produce the end layout.
			var animation = new DoubleAnimationUsingKeyFrames() { FillBehavior = FillBehavior.Stop };
			if (target != null)
				Storyboard.SetTarget(animation, target);
			else
				Storyboard.SetTargetName(animation, targetName);
			Storyboard.SetTargetProperty(animation, new PropertyPath(targetProperty));
			foreach (var keyFrame in keyFrames)
				animation.KeyFrames.Add(keyFrame);
			return animation;
		}
		/// <summary>
		/// Jumps straight to the value at the given millisecond offset, with no interpolation.
		/// </summary>
		static DiscreteDoubleKeyFrame CreateDescreteObjectKeyFrame(double keyTime, double value)
		{
			return new DiscreteDoubleKeyFrame()
			{
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(keyTime)),
				Value = value,
			};
		}
		/// <summary>
		/// Interpolates from the previous frame's value to this one. The speed along the way
		/// follows the cubic spline with control points (x1, y1) and (x2, y2).
		/// </summary>
		static SplineDoubleKeyFrame CreateSplineDoubleKeyFrame(double keyTime, double value, double x1, double y1, double x2, double y2)
		{
			return new SplineDoubleKeyFrame()
			{
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(keyTime)),
				Value = value,
				KeySpline = new KeySpline(new Point(x1, y1), new Point(x2, y2)),
			};
		}
	}
}
