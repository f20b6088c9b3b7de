/*
 * Enum of three position display choices, PositionDuration, Position and DurationLeft, hidden from
 * designer browsing.
 */
using System.ComponentModel;

namespace DevExpress.Xpf.Controls {
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public enum PositionInfoType {
        PositionDuration, 
        Position,
        DurationLeft,
    }
}
