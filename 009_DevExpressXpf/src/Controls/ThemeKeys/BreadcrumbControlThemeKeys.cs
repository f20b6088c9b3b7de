/*
 * Theme resource keys for the breadcrumb control, with PopupBackground standing alone.
 */
namespace DevExpress.Xpf.Controls.ThemeKeys {
	public enum BreadcrumbControlThemeKeys {
		PopupBackground,
		ItemsControlStyleBase,
		ItemsControlStyle,
		ItemsControlTemplate,
		SubItemsControlStyleBase,
		SubItemsControlStyle,
		SubItemsControlTemplate,
		/// <summary>
		/// Each remaining part has a base, a style and a template key; buttons and arrows have two
		/// style keys sharing one base and one template.
		/// </summary>
		ButtonStyleBase,
		ItemButtonStyle,
		SubItemButtonStyle,
		ButtonStyleTemplate,
		ArrowStyleBase,
		ArrowStyle,
		RootItemArrowStyle,
		ArrowTemplate,
		SelectedItemImageStyleBase,
		SelectedItemImageStyle,
		SelectedItemImageTemplate,
		SubItemStyleBase,
		SubItemStyle,
		SubItemTemplate,
		RootItemStyleBase,
		RootItemStyle,
		RootItemTemplate,
		ItemStyleBase,
		ItemStyle,
		ItemTemplate,
	}
}
