/*
 * Enum of five reasons a history change can carry, four selection kinds plus Clear.
 */
namespace DevExpress.Xpf.Controls {
    public enum BreadcrumbHistoryChangingReason {
        SelectNode, SelectItem, SelectItems, SelectPath, Clear,
    }
}
