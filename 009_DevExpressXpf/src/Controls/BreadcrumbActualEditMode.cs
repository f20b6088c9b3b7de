/*
 * Enum of the two concrete edit modes, Items or Path, with no combined option.
 */
namespace DevExpress.Xpf.Controls {
    public enum BreadcrumbActualEditMode {
        Items,
        Path
    }
}
