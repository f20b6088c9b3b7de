/*
 * Declares a handler signature that receives a sender and PageIndexChangingEventArgs.
 */
namespace DevExpress.Xpf.Controls {
    public delegate void PageIndexChangingEventHandler(object sender, PageIndexChangingEventArgs e);
}
