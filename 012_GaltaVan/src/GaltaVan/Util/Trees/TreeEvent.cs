/*
 * Describes a change to a tree: an event kind from the four constants, the affected node and, when
 * the three-argument constructor is used, its parent.
 */
namespace GaltaVan.Util.Trees {
	/// <summary>
	/// Summary description for TreeEvent.
	/// </summary>
	public class TreeEvent {
		public const int NODE_CREATED = 0;
		public const int NODE_CHANGED = 1;
		public const int NODE_MOVED = 2;
		public const int NODE_REMOVED = 3;

		internal ITreeNode parentNode;
		internal ITreeNode node;
		internal int idEvent;

		/// <summary>
		/// Leaves idEvent at 0, which equals NODE_CREATED, and both nodes null.
		/// </summary>
		public TreeEvent() {}

		public TreeEvent(int idEvent, ITreeNode node) {
			this.idEvent = idEvent;
			this.node = node;
		}

		public TreeEvent(int idEvent, ITreeNode node, ITreeNode parentNode) {
			this.idEvent = idEvent;
			this.parentNode = parentNode;
			this.node = node;
		}
	}
}
