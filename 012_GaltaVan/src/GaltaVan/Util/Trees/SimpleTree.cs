namespace GaltaVan.Util.Trees {
	/// <summary>
	/// Tree that forwards node changes to its listeners. Access to child index is locked on the
	/// tree.
	/// </summary>
	public sealed class SimpleTree : MulticastingTree {
		
		private SimpleTreeNode root;
		
		public override ITreeNode getRoot() {
			return root;
		}
		
		/// <summary>
		/// The index counts nodes in depth-first pre-order, with node itself at 0. After each
		/// child, the index is reduced by the number of nodes in that child's subtree.
		/// </summary>
		private ITreeNode getChildAt(SimpleTreeNode node, int treeIndex) {
			if (treeIndex == 0) {
				return node;
			}
	
			ITreeNode childAt=null;
			IEnumeration e = node.getChildren();
			while (e.hasMoreElements() && childAt==null) {
				SimpleTreeNode child = (SimpleTreeNode)e.nextElement();
				childAt=getChildAt(child, treeIndex - 1);
				if (childAt==null) {
					treeIndex -= getSubtreeSize(child);
				}
			}
	
			return childAt;
		}

		private static int getSubtreeSize(SimpleTreeNode node) {
			int size = 1;
			IEnumeration e = node.getChildren();
			while (e.hasMoreElements()) {
				size += getSubtreeSize((SimpleTreeNode)e.nextElement());
			}
			return size;
		}
		
		public override ITreeNode getChildAt(int treeIndex) {
			lock(this) {
				// A negative index gives null, not an exception.
				if (treeIndex<0)
					return null;
				return getChildAt(root, treeIndex);
			}
		}
		internal void treeChanged(TreeEvent _event) {
			callListeners(_event);
		}

		public override void flush() {
			root.removeAllChildren();
		}

		public SimpleTree() {
			root = new SimpleTreeNode(this, null);
		}
		
		public SimpleTree(object rootObject) {
			root = new SimpleTreeNode(this, rootObject);
		}
	}
}
