/*
 * Keeps sub items linked to the element that owns the collection. Inserting copies the owner's
 * AllowSelection and, unless the owner is a NavButton, sets the item's parent and pane and adds it
 * as a logical child. Removing undoes that link.
 */
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Navigation {
	public class TileNavSubItemCollection : NavElementCollectionBase<TileNavSubItem> {
		INavElement Owner;
		internal TileNavSubItemCollection(INavElement owner) {
			Owner=owner;
		}
		protected override void InsertItemCore(TileNavSubItem item) {
			item.AllowSelection=Owner.AllowSelection;
			// Items under a NavButton get only the selection flag and are never parented or added
			// as logical children.
			if(Owner is NavButton)
				return;
			INavElement iitem=item;
			iitem.NavParent=Owner;
			iitem.TileNavPane=Owner.TileNavPane;
			((ILogicalOwner)Owner).AddChild(item);
		}
		protected override void RemoveItemCore(TileNavSubItem item) {
			INavElement iitem=item;
			// Only items this owner parented are unlinked, so an item attached elsewhere is left
			// untouched.
			if(iitem!=null && iitem.NavParent==Owner) {
				iitem.NavParent=null;
				iitem.TileNavPane=null;
				((ILogicalOwner)Owner).RemoveChild(item);
			}
		}
	}
}
