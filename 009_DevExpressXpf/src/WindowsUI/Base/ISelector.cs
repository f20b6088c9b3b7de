/*
 * Selector contracts: a selector selects items, refreshes selection and exposes its selected index
 * and item; each disposable item has a settable owner and selected flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.WindowsUI.Base {
	public interface ISelector {
		void Select(ISelectorItem item);
		void UpdateSelection();
		int SelectedIndex { get; set; }
		object SelectedItem { get; set; }
	}

	public interface ISelectorItem : IDisposable {
		ISelector Owner { get; set; }
		bool IsSelected { get; set; }
	}
}
