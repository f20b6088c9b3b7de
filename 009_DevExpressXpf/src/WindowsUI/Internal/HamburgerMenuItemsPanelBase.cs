/*
 * Base panel that adds subclass-defined special elements to Children, next to the regular items,
 * while ShowSpecialElements is true. Subclasses build these elements in
 * InitializeSpecialElementsCore. The isInitialized flag makes that happen once for each time the
 * elements are shown. Turning the property off removes the elements from Children, clears the list
 * and resets the flag, so the next show builds fresh instances. PopulateChildren adds them back
 * after the base class fills Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class HamburgerMenuItemsPanelBase : HamburgerMenuPanelBase {
		public static readonly DependencyProperty ShowSpecialElementsProperty;
		readonly List<UIElement> specialElements;
		bool isInitialized = false;
		static HamburgerMenuItemsPanelBase() {
			var dProp = DependencyPropertyRegistrator<HamburgerMenuItemsPanelBase>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.ShowSpecialElements, out ShowSpecialElementsProperty, false, (d, e) => d.OnShowSpecialElementsChanged());
		}
		public bool ShowSpecialElements {
			get { return (bool)GetValue(ShowSpecialElementsProperty); }
			set { SetValue(ShowSpecialElementsProperty, value); }
		}
		protected List<UIElement> SpecialElements { get { return specialElements; } }
		public HamburgerMenuItemsPanelBase() {
			specialElements = new List<UIElement>();
		}
		/// <summary>
		/// Guards against adding a second set of elements when ShowSpecialElements is set again
		/// without being cleared in between.
		/// </summary>
		void InitializeSpecialElements() {
			if(isInitialized) return;
			InitializeSpecialElementsCore();
			isInitialized = true;
		}
		protected abstract void InitializeSpecialElementsCore();
		protected virtual void OnShowSpecialElementsChanged() {
			InitializeSpecialElements();
			foreach(var specialElement in SpecialElements) {
				if(specialElement == null) continue;
				// An element that is an IVisualItem may be shown through a separate visual from
				// ItemToVisual. Otherwise the element itself is the child.
				var child = ItemToVisual(specialElement as IVisualItem) ?? specialElement;
				if(ShowSpecialElements && !Children.Contains(child))
					Children.Add(child);
				else if(!ShowSpecialElements)
					Children.Remove(child);
			}
			if(!ShowSpecialElements) {
				SpecialElements.Clear();
				isInitialized = false;
			}
		}
		protected override void PopulateChildren() {
			base.PopulateChildren();
			if(ShowSpecialElements) {
				if(SpecialElements != null) {
					foreach(var specialElement in SpecialElements) {
						var child = ItemToVisual(specialElement as IVisualItem) ?? specialElement;
						// The Contains check stops an element that is already a child from being
						// added twice.
						if(child != null && !Children.Contains(child))
							Children.Add(child);
					}
				}
			}
		}
	}
}
