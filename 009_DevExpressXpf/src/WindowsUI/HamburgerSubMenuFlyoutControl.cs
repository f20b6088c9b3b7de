/*
 * A flyout adorner used for submenus. It turns off move animation, allows the flyout off-screen,
 * uses a 350 ms animation and takes submenu-specific settings. The base mouse-down reaction on the
 * root is suppressed and replayed from a mouse-up handler on the top-level visual, and only while
 * the flyout is open. That handler is attached through a weak wrapper to a root that is itself
 * held by a weak reference. On resize, the render grid is clipped to its own bounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Controls.Primitives;
using DevExpress.Xpf.Core.Native;
using DevExpress.Mvvm.Native;

using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Data.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Flyout.Native;
using DevExpress.Xpf.Editors.Flyout;

namespace DevExpress.Xpf.WindowsUI {
    public class HamburgerSubMenuFlyoutControl : FlyoutAdornerControl {
        /// <summary>
        /// Remembers the root that got the handler, so unsubscribing removes it from that same
        /// element without keeping it alive.
        /// </summary>
        WeakReference subscribedRoot;

        private WeakEventHandler<HamburgerSubMenuFlyoutControl, MouseButtonEventArgs, MouseButtonEventHandler> RootMouseUpHandler {
            get;
            set;
        }

        static HamburgerSubMenuFlyoutControl() {
            var dProp = DependencyPropertyRegistrator<HamburgerSubMenuFlyoutControl>.New();
            dProp.OverrideMetadata(FlyoutBase.AllowMoveAnimationProperty, false)
                .OverrideMetadata(FlyoutBase.AllowOutOfScreenProperty, true)
                .OverrideMetadata(FlyoutBase.AnimationDurationProperty, new Duration(TimeSpan.FromMilliseconds(350d)));
        }
        public HamburgerSubMenuFlyoutControl() {
            Settings = new HamburgerSubMenuFlyoutSettings();
            // The first delegate forwards events to RootMouseUp, the second removes the handler
            // from the element it fired on, and the third builds the MouseButtonEventHandler that
            // is actually attached.
            RootMouseUpHandler = new WeakEventHandler<HamburgerSubMenuFlyoutControl, MouseButtonEventArgs, MouseButtonEventHandler>(this, (flyout, sender, args) => flyout.RootMouseUp(sender, args), (h, sender) => ((UIElement)sender).RemoveHandler(UIElement.MouseUpEvent, h.Handler), (h) => new MouseButtonEventHandler(h.OnEvent));
        }
        /// <summary>
        /// Left empty on purpose to cancel the base mouse-down reaction; RootMouseUp replays it on
        /// mouse release instead.
        /// </summary>
        protected override void RootMouseDown(object sender, MouseButtonEventArgs e) {
        }
        protected virtual void RootMouseUp(object sender, MouseButtonEventArgs e) {
            // Closed flyouts ignore the release, so a mouse-up does nothing unless the flyout is
            // open.
            if(ActualIsOpen) {
                base.RootMouseDown(sender, e);
            }
        }
        protected override void SubscribeWindowCore() {
            base.SubscribeWindowCore();
            subscribedRoot = new WeakReference(LayoutHelper.GetTopLevelVisual(this));
            FrameworkElement root = subscribedRoot.Target as FrameworkElement;
            if(root != null) {
                // handledEventsToo is true, so the release is seen even when a child element
                // marked the event as handled.
                root.AddHandler(UIElement.MouseUpEvent, RootMouseUpHandler.Handler, true);
            }
        }
        protected override void UnsubscribeWindowCore() {
            base.UnsubscribeWindowCore();
            // With covers an unsubscribe that runs before any subscribe, and a collected root
            // yields a null Target; both skip removal.
            FrameworkElement root = subscribedRoot.With(x=>x.Target) as FrameworkElement;
            if(root != null) {
                root.RemoveHandler(UIElement.MouseUpEvent, RootMouseUpHandler.Handler);
            }
        }
        protected override void RenderGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            base.RenderGrid_SizeChanged(sender, e);
            if(RenderGrid != null) {
                // A 200 by 300 grid gets the clip (0, 0, 200, 300), so content reaching past the
                // grid is not drawn.
                RenderGrid.Clip = new RectangleGeometry(new Rect(0, 0, RenderGrid.ActualWidth, RenderGrid.ActualHeight));
            }
        }
    }
}
