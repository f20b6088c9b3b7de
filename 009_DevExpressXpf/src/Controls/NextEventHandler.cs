/*
 * Declares a handler signature that gets a sender and a CancelEventArgs which handlers can cancel.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    public delegate void NextEventHandler(object sender, CancelEventArgs e);
}
