/*
 * Enum of four playback states, Closed, Paused, Playing and Stopped, hidden from designer
 * browsing.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public enum MediaManagerState {
        Closed,
        Paused,
        Playing,
        Stopped,
    }
}
