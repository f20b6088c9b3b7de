/*
 * Declares a view that wraps a navigatable control, with navigator text and an update call.
 */
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface INavigatorView : IView {
        INavigatableControl NavigatableControl { get; set; }

        string NavigatorText { get; set; }

        void UpdateNavigator();
    }
}
