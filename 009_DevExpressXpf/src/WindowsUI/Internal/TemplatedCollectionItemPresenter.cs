/*
 * ContentPresenter for one collection item shown through an optional DataTemplate. With a
 * template, the content is held back and assigned on the first Loaded; without one, it is set at
 * once. Content that isn't a UIElement also becomes the DataContext. A child's layout invalidation
 * additionally invalidates measure on a HamburgerMenuItemsPanelBase parent.
 */
using DevExpress.Mvvm.Native;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;

namespace DevExpress.Xpf.WindowsUI.Internal {
	class TemplatedCollectionItemPresenter : ContentPresenter {
		private object defferedContent;
		public UIElement RootElement {
			get {
				// Null until the template or content has produced a visual child.
				if(VisualTreeHelper.GetChildrenCount(this) > 0)
					return VisualTreeHelper.GetChild(this, 0) as UIElement;
				return null;
			}
		}
		public TemplatedCollectionItemPresenter(DataTemplate template, object content) {
			if(template != null) {
				defferedContent = content;
				this.ContentTemplate = template;
				this.Loaded += OnLoaded;
			}
			else
				Content = content;
			if(!(content is UIElement))
				DataContext = content;
		}
		private void OnLoaded(object sender, RoutedEventArgs e) {
			// Clearing the field makes later Loaded events do nothing. Null content given with a
			// template is never assigned.
			if(defferedContent != null) {
				Content = defferedContent;
				defferedContent = null;
			}
		}
		protected override void ParentLayoutInvalidated(UIElement child) {
			base.ParentLayoutInvalidated(child);
			(Parent as HamburgerMenuItemsPanelBase).Do(x => x.InvalidateMeasure());
		}
	}
}
