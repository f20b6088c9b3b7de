/*
 * Extends ProgressPanel so that showing or hiding the panel also switches an optional host element
 * between Visible and Collapsed.
 */
namespace Magnifier {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    internal sealed class HostedProgressPanel : ProgressPanel {

        private FrameworkElement hostElement;

        public HostedProgressPanel(FrameworkElement host, ProgressBar progressControl, TextBlock messageControl, TextBlock detailControl, Hyperlink linkControl, Button buttonControl) : 
                base(progressControl, messageControl, detailControl, linkControl, buttonControl) {
            this.hostElement = host;
        }

        public override void SetIsShown(bool value) {
            // A null host is allowed; then only the base panel's own controls change.
            if ((this.hostElement != null)) {
                this.hostElement.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
            }

            // The host is set on every call, even when the value is unchanged, whereas the base
            // call updates only on a change.
            base.SetIsShown(value);
        }
    }
}
