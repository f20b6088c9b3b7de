/*
 * Exposes a control together with its items source, item template and template selector dependency
 * properties.
 */
using System.Windows;

namespace DevExpress.Xpf.Navigation.Internal {
	interface IItemsSourceProvider {
		DependencyProperty ItemsSourceProperty { get; }
		DependencyProperty ItemTemplateProperty { get; }
		DependencyProperty ItemTemplateSelectorProperty { get; }
		FrameworkElement Control { get; }
	}
}
