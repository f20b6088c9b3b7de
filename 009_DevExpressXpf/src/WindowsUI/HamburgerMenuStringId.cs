/*
 * Identifiers for localized hamburger menu strings: more-button text and theme selector caption.
 */
using DevExpress.Data.Localization;
using DevExpress.Data.Localization.Internal;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Themes;

namespace DevExpress.Xpf.WindowsUI {
	public enum HamburgerMenuStringId {
		SubMenuMoreButtonText,
		ThemeSelectorCaption,
	}
}
