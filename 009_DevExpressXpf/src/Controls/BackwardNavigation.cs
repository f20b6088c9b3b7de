/*
 * Enum with two values, Default and PageOrder, for choosing backward navigation behaviour.
 */
using System.Windows;

namespace DevExpress.Xpf.Controls {
    public enum BackwardNavigation {
        Default,
        PageOrder,
    }
}
