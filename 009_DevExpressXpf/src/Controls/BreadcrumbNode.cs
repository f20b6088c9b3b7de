/*
 * A live tree node wrapping one data item. The node takes its text, image and child information
 * from the controller's DataAdapter and DataProvider. Its child list is created empty and
 * materialized on first read. The controller calls UpdateProperty to refresh individual values.
 * Changes on an item that implements INotifyPropertyChanged are reported back to the controller
 * together with this node.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Controls.Internal;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbNode : INotifyPropertyChanged {
		/// <summary>
		/// Shared by every node of the tree; child nodes are created through it with this node as
		/// parent.
		/// </summary>
		protected BreadcrumbDataController Controller { get; }
		public BreadcrumbNode ParentNode { get; }
		public object Item { get; }

		ImageSource image;
		public ImageSource Image {
			get { return image; }
			private set { 
				SetPropertyHelper.Set(ref image, value, () => { OnImageChanged(); });
			}
		}
		string text;
		public string Text {
			get { return text; }
			private set {
				SetPropertyHelper.Set(ref text, value, () => { OnTextChanged(); });
			}
		}
		bool hasChildNodes;
		public bool HasChildNodes {
			get { return hasChildNodes; }
			private set {
				SetPropertyHelper.Set(ref hasChildNodes, value, () => { OnHasChildNodesChanged(); });
			}
		}
		/// <summary>
		/// Replaced as a whole by UpdateChildNodes, so bindings see a new collection rather than
		/// in-place edits.
		/// </summary>
		public BreadcrumbNodesCollection ChildNodes { get; private set; }

		/// <summary>
		/// Order matters here. ChildNodes must exist before UpdateHasChildNodes, which reads
		/// ChildNodes.IsChildNodesCreated. Because the collection is fresh, that first check goes
		/// to the adapter and provider.
		/// </summary>
		internal BreadcrumbNode(BreadcrumbNode parentNode, object item, BreadcrumbDataController controller) {
			ParentNode = parentNode;
			Controller = controller;
			Item = item;
			UpdateImage();
			UpdateText();
			UpdateChildNodes();
			UpdateHasChildNodes();
			AttachToItemPropertyChanging();
		}
		internal void UpdateProperty(BreadcrumbDataController.UpdateNodeProperty update) {
			switch (update) {
				case BreadcrumbDataController.UpdateNodeProperty.Text:
					UpdateText();
					break;
				case BreadcrumbDataController.UpdateNodeProperty.Image:
					UpdateImage();
					break;
				case BreadcrumbDataController.UpdateNodeProperty.HasChildren:
					UpdateHasChildNodes();
					break;
				// The new collection is not materialized yet, so HasChildNodes is recomputed
				// through the adapter or provider path.
				case BreadcrumbDataController.UpdateNodeProperty.Children:
					UpdateChildNodes();
					UpdateHasChildNodes();
					break;
			}
		}
		private void UpdateImage() {
			Image = InitializeImage();
		}
		protected virtual ImageSource InitializeImage() {
			return Controller.DataAdapter.GetImage(Item);
		}
		private void UpdateText() {
			Text = InitializeText();
		}
		protected virtual string InitializeText() {
			return Controller.DataAdapter.GetDisplayText(Item);
		}
		private void UpdateChildNodes() {
			// Unhooks the old collection from its source list so it stops reacting to list changes
			// once replaced.
			ChildNodes?.DetachFromChildrenList();
			ChildNodes = InitializeChildNodes();
			RaisePropertyChanged(nameof(ChildNodes));
		}
		protected virtual BreadcrumbNodesCollection InitializeChildNodes() {
			// The lambdas capture this node. Children are fetched only when the collection is
			// first read, and each child node gets this node as its parent.
			return new BreadcrumbNodesCollection(this, () => Controller.DataProvider.GetChildren(Item), (child) => Controller.CreateNode(this, child));
		}
		private void UpdateHasChildNodes() {
			HasChildNodes = InitializeHasChildNodes();
		}
		/// <summary>
		/// Already-created child nodes are counted directly. Otherwise the adapter answers, and a
		/// null answer means unknown. In that case the provider's children are enumerated, which
		/// avoids building child nodes just to answer yes or no.
		/// </summary>
		protected virtual bool InitializeHasChildNodes() {
			if (ChildNodes.IsChildNodesCreated)
				return ChildNodes.Any();
			bool? hasChildren = Controller.DataAdapter.HasChildren(Item);
			if (!hasChildren.HasValue)
				return Controller.DataProvider.GetChildren(Item).Any();
			return hasChildren.Value;
		}
		private void AttachToItemPropertyChanging() {
			(Item as INotifyPropertyChanged).Do((inpc) => {
				inpc.PropertyChanged += OnItemPropertyChanged;
			});
		}
		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
			Controller.NotifyItemPropertyChanged(this, e.PropertyName);
		}

		private void OnImageChanged() {
			RaisePropertyChanged(nameof(Image));
		}
		private void OnTextChanged() {
			RaisePropertyChanged(nameof(Text));
		}
		private void OnHasChildNodesChanged() {
			RaisePropertyChanged(nameof(HasChildNodes));
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
