/*
 * A popup menu that raises bubbling routed events on its PlacementTarget as it opens and closes,
 * so the target's ancestors can react.
 */
using System;
using DevExpress.Xpf.Bars;
using System.Windows;

namespace GaltaVan.NetMemProfiler.WpfControls {
    public class PopupMenuEx : PopupMenu {
        public static RoutedEvent PopupOpening;
        public static RoutedEvent PopupClosed;

        static PopupMenuEx() {
            // Registered once per type in the static constructor, as routed events require.
            PopupOpening = EventManager.RegisterRoutedEvent("PopupOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupMenuEx));
            PopupClosed = EventManager.RegisterRoutedEvent("PopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupMenuEx));
        }

        public PopupMenuEx() {

        }

        protected override void OnOpened(EventArgs e) {
            // Raised before the base opening logic.
            this.PlacementTarget.RaiseEvent(new RoutedEventArgs(PopupOpening));
            base.OnOpened(e);
        }

        protected override void OnClosed(EventArgs e) {
            // Raised only after the base closing logic has run.
            base.OnClosed(e);
            this.PlacementTarget.RaiseEvent(new RoutedEventArgs(PopupClosed));
        }
    }
}
