/*
 * Declares a handler signature for SelectedIndexChangedEventArgs that is hidden from editors and
 * the property browser.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public delegate void SelectedIndexChangedEventHandler(object sender, SelectedIndexChangedEventArgs e);
}
