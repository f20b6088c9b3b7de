/*
 * Interface for objects that expose the BreadcrumbNode they are tied to.
 */
namespace DevExpress.Xpf.Controls {
    public interface IBreadcrumbItem {
        BreadcrumbNode BreadcrumbNode { get; }
    }
}
