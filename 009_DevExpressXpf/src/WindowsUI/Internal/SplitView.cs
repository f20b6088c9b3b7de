/*
 * Hosts a main content element and a side pane that opens, closes or collapses to a compact strip,
 * with an optional overlay that closes the pane when clicked. Changes to IsPaneOpen, DisplayMode
 * and PanePlacement all go through UpdateActualState, which works out the ActualState value and,
 * once the control is loaded, plays a storyboard from the previous state to the new one.
 * SplitViewTemplateSettings holds the pane widths and clip offset that the template and
 * storyboards bind to. A pane clip rectangle hides the part of the pane outside the current width.
 * ActualOpenPaneWidth is kept in step with the template settings, but only while no storyboard is
 * running.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using DevExpress.Xpf.Utils;
using System.Windows.Markup;
using System.Windows.Threading;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
namespace DevExpress.Xpf.WindowsUI.Internal {
	[TemplatePart(Name = PART_Content, Type = typeof(Decorator)), TemplatePart(Name = PART_Pane, Type = typeof(Decorator)), TemplatePart(Name = PART_PaneRoot, Type = typeof(UIElement)), TemplatePart(Name = PART_LightDismissLayer, Type = typeof(UIElement)), ContentProperty("Content")]
	public class SplitView : Control {
		public event System.EventHandler PaneClosed;
		public event EventHandler<CancelEventArgs> PaneClosing;
		const string PART_Content = "PART_Content";
		const string PART_Pane = "PART_Pane";
		const string PART_PaneRoot = "PART_PaneRoot";
		const string PART_LightDismissLayer = "LightDismissLayer";
		public static readonly DependencyProperty AnimationSettingsProperty;
		public static readonly DependencyProperty CompactPaneWidthProperty;
		public static readonly DependencyProperty OpenPaneWidthProperty;
		public static readonly DependencyProperty IsPaneOpenProperty;
		public static readonly DependencyProperty DisplayModeProperty;
		public static readonly DependencyProperty PanePlacementProperty;
		public static readonly DependencyProperty ContentProperty;
		public static readonly DependencyProperty PaneProperty;
		public static readonly DependencyProperty PaneBackgroundProperty;
		public static readonly DependencyProperty ActualStateProperty;
		static readonly DependencyPropertyKey ActualStatePropertyKey;
		public static readonly DependencyProperty ActualOpenPaneWidthProperty;
		public static readonly DependencyProperty PaneSvgPaletteProperty;
		/// <summary>
		/// The storyboard now playing; assigning null is what triggers the width and clip resync
		/// after an animation.
		/// </summary>
		Storyboard currentAnimation;
		readonly SplitViewTemplateSettings templateSettings;
		SplitViewState prevState;
		/// <summary>
		/// Set when a transition is put off until arrange because the open width comes from
		/// measuring the pane.
		/// </summary>
		bool animateTransition;
		/// <summary>
		/// Set by the light-dismiss path, which has already raised PaneClosing, so
		/// OnIsPaneOpenChanged does not raise it a second time.
		/// </summary>
		bool skipClosingEvent;
		bool canAnimate;
		static SplitView() {
			DependencyPropertyRegistrator<SplitView>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.AnimationSettings, out AnimationSettingsProperty, null)
				.Register(x => x.CompactPaneWidth, out CompactPaneWidthProperty, 48.0, (d, e) => d.OnCompactPaneWidthChanged())
				.Register(x => x.OpenPaneWidth, out OpenPaneWidthProperty, 320.0, (d, e) => d.OnOpenPaneWidthChanged())
				.Register(x => x.ActualOpenPaneWidth, out ActualOpenPaneWidthProperty, double.NaN)
				.Register(x => x.IsPaneOpen, out IsPaneOpenProperty, false, (d, e) => d.OnIsPaneOpenChanged())
				.Register(x => x.DisplayMode, out DisplayModeProperty, SplitViewDisplayMode.Overlay, (d, e) => d.OnDisplayModeChanged())
				.Register(x => x.PanePlacement, out PanePlacementProperty, SplitViewPanePlacement.Left, (d, e) => d.OnPanePlacementChanged())
				.Register(x => x.Content, out ContentProperty, null, (d, e) => d.OnContentChanged(e))
				.RegisterReadOnly(x => x.ActualState, out ActualStatePropertyKey, out ActualStateProperty, SplitViewState.Closed, (d, e) => d.OnActualStateChanged(e))
				.Register(x => x.Pane, out PaneProperty, null, (d, e) => d.OnPaneChanged(e))
				.Register(x => x.PaneBackground, out PaneBackgroundProperty, null)
				.Register(x => x.PaneSvgPalette, out PaneSvgPaletteProperty, null)
				;
		}
		public HamburgerMenuAnimationSettings AnimationSettings { get { return (HamburgerMenuAnimationSettings)GetValue(AnimationSettingsProperty); } set { this.SetValue(AnimationSettingsProperty, value); } }
		public double CompactPaneWidth { get { return (double)GetValue(CompactPaneWidthProperty); } set { this.SetValue(CompactPaneWidthProperty, value); } }
		public double OpenPaneWidth { get { return (double)GetValue(OpenPaneWidthProperty); } set { this.SetValue(OpenPaneWidthProperty, value); } }
		public double ActualOpenPaneWidth { get { return (double)GetValue(ActualOpenPaneWidthProperty); } set { this.SetValue(ActualOpenPaneWidthProperty, value); } }
		public bool IsPaneOpen { get { return (bool)GetValue(IsPaneOpenProperty); } set { this.SetValue(IsPaneOpenProperty, value); } }
		public SplitViewDisplayMode DisplayMode { get { return (SplitViewDisplayMode)GetValue(DisplayModeProperty); } set { this.SetValue(DisplayModeProperty, value); } }
		public SplitViewPanePlacement PanePlacement { get { return (SplitViewPanePlacement)GetValue(PanePlacementProperty); } set { this.SetValue(PanePlacementProperty, value); } }
		public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { this.SetValue(ContentProperty, value); } }
		public UIElement Pane { get { return (UIElement)GetValue(PaneProperty); } set { this.SetValue(PaneProperty, value); } }
		public SplitViewState ActualState { get { return (SplitViewState)GetValue(ActualStateProperty); } protected set { this.SetValue(ActualStatePropertyKey, value); } }
		public Brush PaneBackground { get { return (Brush)GetValue(PaneBackgroundProperty); } set { this.SetValue(PaneBackgroundProperty, value); } }
		public WpfSvgPalette PaneSvgPalette { get { return (WpfSvgPalette)GetValue(PaneSvgPaletteProperty); } set { this.SetValue(PaneSvgPaletteProperty, value); } }
		public SplitViewTemplateSettings TemplateSettings { get { return templateSettings; } }
		/// <summary>
		/// Worked cases: with OpenPaneWidth 320 this returns 320; with NaN and a pane whose Width
		/// is 250 it returns 250; if the pane's Width is NaN it returns ActualWidth; if the pane is
		/// not a FrameworkElement it returns NaN.
		/// </summary>
		protected internal double CalculatedOpenPaneWidth { get { return double.IsNaN(OpenPaneWidth) ? GetElementWidth(Pane) : OpenPaneWidth; } }
		protected internal UIElement PaneRoot { get; private set; }
		protected Decorator ContentContainer { get; private set; }
		protected Decorator PaneContainer { get; private set; }
		protected UIElement LightDismissLayer { get; private set; }
		internal Storyboard CurrentAnimation {
			get { return currentAnimation; }
			private set {
				if(value != currentAnimation) {
					currentAnimation = value;
					if(currentAnimation == null) {
						SyncOpenPaneWidth();
						UpdatePaneClip(ActualHeight);
						// Queued on the dispatcher so the clip is fitted again after pending
						// layout; EnsurePaneClip skips this if a new storyboard has started in the
						// meantime.
						Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(EnsurePaneClip));
					}
				}
			}
		}
		/// <summary>
		/// Before Loaded, state changes take effect at once with no storyboard; this also covers
		/// the UpdateActualState call in the constructor.
		/// </summary>
		bool ActualCanAnimate { get { return IsLoaded && canAnimate; } }
		public SplitView() {
			templateSettings = new SplitViewTemplateSettings();
			UpdateTemplateSettings();
			UpdateActualState();
			Loaded += OnLoaded;
		}
		public override void OnApplyTemplate() {
			// Children are detached from the old template's decorators first, because an element
			// can have only one parent and is placed in the new decorators below.
			PaneContainer.Do(x => x.Child = null);
			ContentContainer.Do(x => x.Child = null);
			LightDismissLayer.Do(x => x.MouseUp -= OnLightDismissLayerMouseUp);
			base.OnApplyTemplate();
			PaneRoot = GetTemplateChild(PART_PaneRoot) as UIElement;
			LightDismissLayer = GetTemplateChild(PART_LightDismissLayer) as UIElement;
			PaneContainer = GetTemplateChild(PART_Pane) as Decorator;
			ContentContainer = GetTemplateChild(PART_Content) as Decorator;
			LightDismissLayer.Do(x => x.MouseUp += OnLightDismissLayerMouseUp);
			PaneContainer.Do(x => x.Child = Pane);
			ContentContainer.Do(x => x.Child = Content);
			UpdateTemplateSettings();
			// Storyboards find the pane transforms by these names, so they must be registered
			// again for every new template.
			RegisterTransforms();
		}
		void RegisterTransforms() {
			// RegisterName throws if the name is already registered, so any old registration is
			// removed first. Any exception is swallowed, for example when PaneRoot or its Clip is
			// missing.
			try {
				if(FindName("PaneTransform") != null)
					UnregisterName("PaneTransform");
				if(FindName("PaneClipRectangleTransform") != null)
					UnregisterName("PaneClipRectangleTransform");
				RegisterName("PaneTransform", PaneRoot.RenderTransform);
				RegisterName("PaneClipRectangleTransform", PaneRoot.Clip.Transform);
			}
			catch { }
		}
		void OnLightDismissLayerMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if(IsPaneOpen && (DisplayMode == SplitViewDisplayMode.Overlay || DisplayMode == SplitViewDisplayMode.CompactOverlay)) {
				// When a handler cancels PaneClosing, the pane stays open.
				if(RaiseClosing()) return;
				skipClosingEvent = true;
				SetCurrentValue(IsPaneOpenProperty, false);
			}
		}
		protected virtual void OnPaneChanged(DependencyPropertyChangedEventArgs e) {
			PaneContainer.Do(x => x.Child = Pane);
			UpdateTemplateSettings();
		}
		protected virtual void OnContentChanged(DependencyPropertyChangedEventArgs e) {
			ContentContainer.Do(x => x.Child = Content);
		}
		protected virtual void OnOpenPaneWidthChanged() {
			UpdateTemplateSettings();
		}
		protected virtual void OnCompactPaneWidthChanged() {
			UpdateTemplateSettings();
		}
		protected override Size MeasureOverride(Size constraint) {
			// For an automatic open width, the pane is measured first so its desired width reaches
			// the template settings before the template is measured.
			if(double.IsNaN(OpenPaneWidth) && Pane != null) {
				Pane.Measure(constraint);
				TemplateSettings.UpdateTemplateSize(Pane.DesiredSize.Width, CompactPaneWidth);
				SyncOpenPaneWidth();
			}
			var size = base.MeasureOverride(constraint);
			return size;
		}
		protected override Size ArrangeOverride(Size arrangeBounds) {
			var size = base.ArrangeOverride(arrangeBounds);
			// The clip update is skipped inside UpdateTemplateSettings here and done on the next
			// line, using the height just arranged rather than ActualHeight, which may not yet be
			// updated.
			UpdateTemplateSettings(true);
			UpdatePaneClip(size.Height);
			// Runs any transition that was put off because it needed the width measured in this
			// pass.
			RestartAnimationOnPaneWidthChanged();
			return size;
		}
		protected void UpdateTemplateSettings(bool suppressClipUpdate = false) {
			// Only acts when UpdateTemplateSize returns true; a false result skips both the clip
			// update and the width sync.
			if(TemplateSettings.UpdateTemplateSize(CalculatedOpenPaneWidth, CompactPaneWidth)) {
				if(!suppressClipUpdate) {
					UpdatePaneClip(ActualHeight);
				}
				SyncOpenPaneWidth();
			}
		}
		void SyncOpenPaneWidth() {
			// While a storyboard runs, ActualOpenPaneWidth is left alone; the CurrentAnimation
			// setter syncs it once the storyboard is cleared.
			if(CurrentAnimation != null) {
				return;
			}
			SetCurrentValue(ActualOpenPaneWidthProperty, TemplateSettings.OpenPaneWidth);
		}
		void EnsurePaneClip() {
			if(CurrentAnimation == null) {
				UpdatePaneClip(ActualHeight);
			}
		}
		protected void UpdatePaneClip(double actualHeight) {
			var clipRectangle = PaneRoot.With(x => x.Clip) as RectangleGeometry;
			if(clipRectangle != null) {
				// The clip always covers the full open width and the given height. For compact
				// closed states it is then shifted by CompactWidthClipOffset, so that only the
				// compact strip on the placement side stays visible.
				clipRectangle.Rect = new Rect(0, 0, TemplateSettings.OpenPaneWidth, actualHeight);
				if(ActualState == SplitViewState.ClosedCompactLeft) {
					TemplateSettings.CompactWidthClipOffset = TemplateSettings.NegativeOpenPaneWidthMinusCompactWidth;
				} else if(ActualState == SplitViewState.ClosedCompactRight) {
					TemplateSettings.CompactWidthClipOffset = TemplateSettings.OpenPaneWidthMinusCompactWidth;
				} else {
					TemplateSettings.CompactWidthClipOffset = 0;
				}
				// While a storyboard runs, the X value of the clip translation is left alone so
				// that the storyboard can drive it.
				if(CurrentAnimation == null) {
					var transform = clipRectangle.Transform as TranslateTransform;
					transform.Do(x => x.SetCurrentValue(TranslateTransform.XProperty, TemplateSettings.CompactWidthClipOffset));
				}
			}
		}
		protected virtual void OnPanePlacementChanged() {
			UpdateActualState();
		}
		protected virtual void OnDisplayModeChanged() {
			UpdateActualState();
		}
		protected virtual void OnIsPaneOpenChanged() {
			if(!IsPaneOpen && !skipClosingEvent) {
				// Here PaneClosing is raised with its result ignored, so IsPaneOpen set from
				// outside closes the pane whatever the handlers set in Cancel.
				RaiseClosing();
			}
			skipClosingEvent = false;
			UpdateActualState();
			if(!IsPaneOpen) {
				RaiseClosed();
			}
		}
		protected virtual void OnActualStateChanged(DependencyPropertyChangedEventArgs e) {
			UpdatePaneClip(ActualHeight);
		}
		protected virtual void UpdateActualState() {
			// Closed is used for Overlay and Inline modes when the pane is shut; the compact modes
			// keep a visible strip.
			SplitViewState state = SplitViewState.Closed;
			if(!IsPaneOpen) {
				if(DisplayMode == SplitViewDisplayMode.CompactInline || DisplayMode == SplitViewDisplayMode.CompactOverlay) {
					state = SplitViewState.ClosedCompactLeft;
				}
			} else {
				if(DisplayMode == SplitViewDisplayMode.Overlay) {
					state = SplitViewState.OpenOverlayLeft;
				} else if(DisplayMode == SplitViewDisplayMode.CompactOverlay) {
					state = SplitViewState.OpenCompactOverlayLeft;
				} else {
					state = SplitViewState.OpenInlineLeft;
				}
			}
			if(PanePlacement == SplitViewPanePlacement.Right && state != SplitViewState.Closed) {
				// Adds four to the Left state's value to get the matching Right state; Closed has
				// no placement and is left unchanged.
				state = state + 4;
			}
			if(ActualCanAnimate) {
				// prevState is taken before ActualState is overwritten, so it marks the start of
				// the transition.
				prevState = ActualState;
				// With an automatic width, the storyboard would need a pane width that is not yet
				// measured, so animation waits for RestartAnimationOnPaneWidthChanged during
				// arrange.
				if(double.IsNaN(OpenPaneWidth)) {
					animateTransition = true;
					InvalidateMeasure();
					InvalidateArrange();
				} else
					Animate(SplitViewAnimationFactory.GetAnimationStoryboard(prevState, state, this));
			}
			ActualState = state;
		}
		/// <summary>
		/// A null storyboard leaves the state change without animation.
		/// </summary>
		private void Animate(Storyboard storyboard) {
			if(storyboard == null)
				return;
			if(CurrentAnimation != null)
				CurrentAnimation.SkipToFill(this);
			CurrentAnimation = storyboard;
			storyboard.Completed += (d, e) => {
				// A storyboard replaced earlier may still complete later; this check stops it from
				// clearing the newer storyboard.
				if(storyboard == CurrentAnimation)
					CurrentAnimation = null;
			};
			try {
				// The storyboard is started as controllable, which the SkipToFill call above
				// needs. If Begin throws, clearing CurrentAnimation runs the same resync as a
				// normal finish.
				storyboard.Begin(this, true);
			} catch {
				CurrentAnimation = null;
			}
		}
		void RestartAnimationOnPaneWidthChanged() {
			// The flag is cleared before the checks, so one deferred transition is played at most
			// once.
			bool doUpdatePaneClip = animateTransition;
			animateTransition = false;
			if(!ActualCanAnimate || !doUpdatePaneClip) {
				return;
			}
			Animate(SplitViewAnimationFactory.GetAnimationStoryboard(prevState, ActualState, this));
		}
		void OnLoaded(object sender, RoutedEventArgs e) {
			UpdateTemplateSettings();
			// Registration is repeated here because PaneRoot's transforms can first become
			// reachable after OnApplyTemplate, and any failure there is swallowed.
			RegisterTransforms();
			// Animation is enabled only after the first settings and names are in place.
			canAnimate = true;
		}
		static double GetElementWidth(UIElement pane) {
			FrameworkElement paneAsFrameworkElement = pane as FrameworkElement;
			if(paneAsFrameworkElement == null) return double.NaN;
			if(!double.IsNaN(paneAsFrameworkElement.Width)) return paneAsFrameworkElement.Width;
			return paneAsFrameworkElement.ActualWidth;
		}
		void RaiseClosed() {
			PaneClosed.Do(x => x(this, EventArgs.Empty));
		}
		bool RaiseClosing() {
			var args = new CancelEventArgs();
			PaneClosing.Do(x => x(this, args));
			return args.Cancel;
		}
		static class SplitViewAnimationFactory {
			static SplitViewAnimationBuilder defaultAnimationBuilder;
			static SplitViewAnimationFactory() {
				defaultAnimationBuilder = new SplitViewAnimationBuilder();
			}
			public static Storyboard GetAnimationStoryboard(SplitViewState fromState, SplitViewState toState, SplitView target) {
				if(target.AnimationSettings == null) {
					return defaultAnimationBuilder.GetAnimationStoryboard(fromState, toState, target);
				}
				// A supplied settings object without an Animator falls back to the one default
				// builder shared by all SplitView instances.
				return (target.AnimationSettings.Animator ?? defaultAnimationBuilder).GetAnimationStoryboard(fromState, toState, target);
			}
		}
	}
}
