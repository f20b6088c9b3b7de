/*
 * Identifiers for localized strings of navigation customization: the menu entries for navigation
 * options, compact mode and maximum item count, and the customization form's caption, compact and
 * item-count labels, display order label, and OK, Cancel and Reset buttons.
 */
using System.Windows;
using DevExpress.Data;
using DevExpress.Data.Localization;
using DevExpress.Data.Localization.Internal;
using DevExpress.Xpf.Editors.Themes;

namespace DevExpress.Xpf.Navigation {
	public enum NavigationStringId {
		CustomizationMenu_NavigationOptions,
		CustomizationMenu_IsCompact,
		CustomizationMenu_MaxItemsCount,
		CustomizationForm_Caption,
		CustomizationForm_CompactModeCheckLabel,
		CustomizationForm_MaximumItemsCountLabel,
		CustomizationForm_DisplayOrderLabel,
		CustomizationForm_OKButton,
		CustomizationForm_CancelButton,
		CustomizationForm_ResetButton
	}
}
