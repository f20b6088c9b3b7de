/*
 * A command button whose Visibility is recomputed from IsEnabled through VisibilityHelper whenever
 * the enabled state changes, and which supplies its own automation peer type.
 */
using DevExpress.Xpf.WindowsUI.Base;
using DevExpress.Xpf.WindowsUI.UIAutomation;
using System;
using System.Windows;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.WindowsUI.Internal {
    public class ForwardButton : CommandButton {
        static ForwardButton() {
            var registrator = new DependencyPropertyRegistrator<ForwardButton>();
            registrator.OverrideDefaultStyleKey(DefaultStyleKeyProperty);
        }
        public ForwardButton() {
            // Only changes run the handler, so Visibility is not derived from IsEnabled until
            // IsEnabled first changes.
            this.IsEnabledChanged += ForwardButton_IsEnabledChanged;
        }

        void ForwardButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.Visibility = VisibilityHelper.Convert(IsEnabled, Visibility.Collapsed);
        }

        protected override AutomationPeer OnCreateAutomationPeer() {
            return new ForwardButtonAutomationPeer(this);
        }
    }
}
