/*
 * Enum of edit modes where Both adds a combined choice to Items and Path.
 */
namespace DevExpress.Xpf.Controls {
    public enum BreadcrumbEditMode {
        Items,
        Path,
        Both        
    }
}
