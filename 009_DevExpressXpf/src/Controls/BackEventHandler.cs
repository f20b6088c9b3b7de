/*
 * Declares a handler signature that gets a sender and a cancellable CancelEventArgs.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    public delegate void BackEventHandler(object sender, CancelEventArgs e);

}
