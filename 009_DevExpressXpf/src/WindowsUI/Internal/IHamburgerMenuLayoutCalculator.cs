/*
 * Hamburger item layout: compact width and minimum height settings, measure and arrange passes
 * over item infos with arrangement through a caller-supplied delegate, a visibility test and a
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface IHamburgerMenuLayoutCalculator {
		bool IsCompact { get; set; }
		double CompactItemWidth { get; set; }
		double MinItemHeight { get; set; }
		Size OnMeasure(IEnumerable<HamburgerItemMeasureInfo> items);
		Size OnArrange(Size finalSize, IEnumerable<HamburgerItemMeasureInfo> items, Action<HamburgerItemMeasureInfo> arrangeDelegate);
		bool IsItemVisible(HamburgerItemMeasureInfo info);
		void Reset();
	}
}
