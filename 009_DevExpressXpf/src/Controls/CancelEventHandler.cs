/*
 * Declares a handler signature taking a sender and a CancelEventArgs whose Cancel flag handlers
 * can set.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    public delegate void CancelEventHandler(object sender, CancelEventArgs e);
}
