/*
 * Internal interface through which an object supplies its own next and previous page objects.
 */
namespace DevExpress.Xpf.Controls {
    internal interface ISupportCustomNavigation {
        object NextPage { get; }
        object PreviousPage { get; }
    }
}
