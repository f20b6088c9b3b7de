/*
 * Declares FinishEventHandler, whose CancelEventArgs lets a handler cancel the action it reports.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    public delegate void FinishEventHandler(object sender, CancelEventArgs e);
}
