/*
 * Content selector contracts: a selector with settable content template and template selector, and
 * a disposable selector item exposing its content and template choices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.WindowsUI.Base {
	public interface IContentSelector : ISelector {
		DataTemplate ContentTemplate { get; set; }
		DataTemplateSelector ContentTemplateSelector { get; set; }
	}

	public interface IContentSelectorItem : ISelectorItem, IDisposable {
		object Content { get; }
		DataTemplate ContentTemplate { get; }
		DataTemplateSelector ContentTemplateSelector { get; }
	}
}
