/*
 * Navigation element contract: a clickable input element and logical owner, with a navigation
 * parent, selection permission, item presence and owning TileNavPane.
 */
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Mvvm.UI;

namespace DevExpress.Xpf.Navigation {
	public interface INavElement : IClickable, ILogicalOwner, IInputElement {
		INavElement NavParent { get; set; }
		bool AllowSelection { get; set; }
		bool HasItems { get; }
		TileNavPane TileNavPane { get; set; }
	}
}
