/*
 * Provides the shared base for the WindowsUI automation peers. The non-generic class resolves name
 * and automation id in two stages: a virtual Impl method tries the base peer and then the
 * AutomationProperties values, and the sealed Core override falls back to the owner's type name.
 * The generic class types Owner. The headered subclass inserts the header text between those
 * stages. A static helper walks the visual tree to collect peers for descendants.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using DevExpress.Xpf.Bars.Automation;
using DevExpress.Xpf.Utils;

namespace DevExpress.Xpf.WindowsUI.UIAutomation {
	public abstract class WinUIAutomationPeerBase : BaseNavigationAutomationPeer {
		/// <summary>
		/// Depth-first walk that stops once the callback returns true. A child accepted by the
		/// filter, or any UIElement3D, gets its own peer and is not descended into; other children
		/// are searched recursively. The filter must only accept UIElements, because the child is
		/// cast directly.
		/// </summary>
		protected static bool Iterate(DependencyObject parent, IteratorCallback callback, FilterCallback filterCallback) {
			bool callbackResult = false;
			if(parent != null) {
				AutomationPeer peer = null;
				int count = VisualTreeHelper.GetChildrenCount(parent);
				for(int i = 0; i < count && !callbackResult; i++) {
					DependencyObject obj = VisualTreeHelper.GetChild(parent, i);
					if(filterCallback(obj)) {
						peer = UIElementAutomationPeer.CreatePeerForElement((UIElement)obj);
						if(peer != null) {
							callbackResult = callback(peer);
							continue;
						}
					}
					if(obj != null && obj is UIElement3D) {
						peer = UIElement3DAutomationPeer.CreatePeerForElement((UIElement3D)obj);
						if(peer != null) {
							callbackResult = callback(peer);
							continue;
						}
					}
					callbackResult = Iterate(obj, callback, filterCallback);
				}
			}
			return callbackResult;
		}
		protected delegate bool IteratorCallback(AutomationPeer peer);
		protected delegate bool FilterCallback(object obj);
		protected WinUIAutomationPeerBase(FrameworkElement owner) : base(owner) { }
		/// <summary>
		/// Sealed so subclasses customize only GetNameImpl; an empty result becomes the owner's
		/// type name, so a name is never empty.
		/// </summary>
		sealed protected override string GetNameCore() {
			string baseName = GetNameImpl();
			if(!string.IsNullOrEmpty(baseName))
				return baseName;
			return Owner.GetType().Name;
		}
		protected virtual string GetNameImpl() {
			string baseName = base.GetNameCore();
			if(string.IsNullOrEmpty(baseName)) {
				bool isAutomationTextName = false;
				// Used only when the base peer yields no name, and returned only when the out flag
				// reports that a value was found.
				object name = TryGetAutomationPropertyValue(AutomationProperties.NameProperty, out isAutomationTextName);
				if(isAutomationTextName)
					return (string)name;
			}
			return baseName;
		}
		/// <summary>
		/// Same sealed fallback to the owner's type name as the name, applied to the automation id.
		/// </summary>
		sealed protected override string GetAutomationIdCore() {
			string baseId = GetAutomationIdImpl();
			if(!string.IsNullOrEmpty(baseId))
				return baseId;
			return Owner.GetType().Name;
		}
		protected virtual string GetAutomationIdImpl() {
			string baseId = base.GetAutomationIdCore();
			if(string.IsNullOrEmpty(baseId)) {
				bool isAutomationId = false;
				object id = TryGetAutomationPropertyValue(AutomationProperties.AutomationIdProperty, out isAutomationId);
				if(isAutomationId)
					return (string)id;
			}
			return baseId;
		}
		protected override string GetClassNameCore() {
			return Owner.GetType().Name;
		}
	}
	/// <summary>
	/// Generic variant that casts the base Owner to T, so derived peers reach control-specific
	/// members without casting.
	/// </summary>
	public abstract class WinUIAutomationPeerBase<T> : WinUIAutomationPeerBase where T : FrameworkElement {
		protected WinUIAutomationPeerBase(T owner) : base(owner) { }
		public T Owner {
			get { return (T)(base.Owner); }
		}
	}
	public abstract class HeaderedControlAutomationPeerBase<T> : WinUIAutomationPeerBase<T> where T : FrameworkElement {
		protected HeaderedControlAutomationPeerBase(T owner) : base(owner) { }
		protected abstract object Header { get; }
		/// <summary>
		/// The header's ToString is used only when the base chain found no id; a null header gives
		/// an empty string, which the sealed override then replaces with the type name.
		/// </summary>
		protected override string GetAutomationIdImpl() {
			string baseId = base.GetAutomationIdImpl();
			if(string.IsNullOrEmpty(baseId)) {
				if(Header == null)
					return string.Empty;
				return Header.ToString();
			}
			return baseId;
		}
		/// <summary>
		/// The header fallback for the name works the same way as for the id above.
		/// </summary>
		protected override string GetNameImpl() {
			string baseName = base.GetNameImpl();
			if(string.IsNullOrEmpty(baseName)) {
				if(Header == null)
					return string.Empty;
				return Header.ToString();
			}
			return baseName;
		}
	}
}
