/*
 * Selectable contract, and a hamburger variant with a select-on-click flag.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISelectable {
		bool IsSelected { get; set; }
	}

	public interface ISelectableHamburgerMenuItem : ISelectable {
		bool SelectOnClick { get; }
	}
}
