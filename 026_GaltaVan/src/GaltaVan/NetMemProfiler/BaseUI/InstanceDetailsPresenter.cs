/*
 * Keeps two instance views in step with a navigator. A source change clears the navigator and both
 * views, and each selection resets both views before showing the chosen instance.
 */
using System;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public partial class InstanceDetailsPresenter : PresenterBase {
        private void source_Changed( object sender, EventArgs e ) {
            Clear();
        }

        private void navigator_InstanceSelected( object sender, InstanceSelectedEventArgs e ) {
            this.instanceView.Instance = null;
            this.referencesView.Instance = null;
            // A null instance leaves both views empty.
            if( e.Instance != null ) {
                ShowInstance( e.Snapshot, e.Instance );
            }
        }

        public InstanceNavigator Navigator {
            get { return this.navigator; }
        }

        public void Clear() {
            Navigator.Clear();
            this.instanceView.Instance = null;
            this.referencesView.Instance = null;
        }
    }
}
