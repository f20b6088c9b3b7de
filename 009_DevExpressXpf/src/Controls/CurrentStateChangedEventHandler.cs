/*
 * Declares a handler signature for CurrentStateChangedEventArgs that is hidden from editors and
 * the property browser.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public delegate void CurrentStateChangedEventHandler(object sender, CurrentStateChangedEventArgs e);
}
