/*
 * Declares a handler signature for IsFullscreenChangedEventArgs that is hidden from editors and
 * the property browser.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public delegate void IsFullscreenChangedEventHandler(object sender, IsFullscreenChangedEventArgs e);
}
