/*
 * Internal contract for a settable item template and template selector.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.WindowsUI.Internal {
	interface ISupportItemTemplate {
		DataTemplate ItemTemplate { get; set; }
		DataTemplateSelector ItemTemplateSelector { get; set; }
	}
}
