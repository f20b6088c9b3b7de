namespace GaltaVan.Util.Trees {
	using System;
	using GaltaVan;
	using System.Collections;
	
	/// <summary> Provides a simple implementation of the ITreeNode interface. This
	/// is the base class you would use to get an implementation up and running
	/// quickly.
	/// </summary>
	sealed class SimpleTreeNode:ITreeNode {
		/// <summary>
		/// Shared by every node of one tree; it receives all change events and is the lock for
		/// every structural edit.
		/// </summary>
		private SimpleTree tree;
		/// <summary>
		/// Null for the root and after removeNode; the move and remove methods check for null here
		/// and throw.
		/// </summary>
		private SimpleTreeNode parent;
		/// <summary>
		/// Index order in this list is the child order that callers and the UI see.
		/// </summary>
		private System.Collections.ArrayList children = new System.Collections.ArrayList();
		private System.Object _object;
		
		/// <summary> Creates a new tree node.
		/// </summary>
		internal SimpleTreeNode(SimpleTree tree, System.Object _object) {
			this.tree = tree;
			this._object = _object;
		}
		
		/// <summary> Utility class to provide list of children in proper
		/// format.
		/// 
		/// </summary>
		/// <version> 06/06/97
		/// </version>
		private class ChildEnumeration : IEnumeration {
			/// <summary>
			/// This is the live list, not a copy, so adding or removing children during enumeration
			/// shifts what nextElement returns.
			/// </summary>
			private System.Collections.ArrayList children;
			private int index = 0;
			
			/// <summary> Constructs a new enumeration for our list of children.
			/// 
			/// </summary>
			/// <param name="children">Our children as a linked list.
			/// </param>
			internal ChildEnumeration(System.Collections.ArrayList children) {
				this.children = children;
			}
			
			/// <summary> Tests to see if we have more children.
			/// 
			/// </summary>
			/// <returns> True if we have more children, false otherwise.
			/// </returns>
			public bool hasMoreElements() {
				return index < children.Count;
			}
			
			/// <summary> Gets the next child.
			/// 
			/// </summary>
			/// <returns> The next child.
			/// </returns>
			public System.Object nextElement() {
				// Past the end the ArrayList indexer throws, so callers must check hasMoreElements
				// first.
				return children[index++];
			}
		}
		
		/// <summary> Get the user object of this node.
		/// 
		/// </summary>
		/// <returns> The user object of this node.
		/// </returns>
		public System.Object getObject() {
			return _object;
		}
		
		/// <summary> Get the enumeration of children.
		/// 
		/// </summary>
		/// <returns> An enumeration of our children.
		/// </returns>
		public IEnumeration getChildren() {
			return new ChildEnumeration(children);
		}
		
		public void  putChildrenEnumeration(IEnumeration enumeration) {
			// May not have storage behind the node enough to create this information
		}
		
		/// <summary> Get the parent of this node.
		/// 
		/// </summary>
		/// <returns> The parent of this node.
		/// </returns>
		public ITreeNode getParent() {
			return parent;
		}
		
		/// <summary> Get the root of this nodes enclosing tree.
		/// 
		/// </summary>
		/// <returns> The root of the enclosing tree.
		/// </returns>
		public ITreeNode getRoot() {
			// Asks the tree, so even a removed node still reports the tree's root.
			return tree.getRoot();
		}
		
		/// <summary> Gets the index of the specified child. 
		/// 
		/// </summary>
		/// <returns> Index of child, or -1 if not child of this node.
		/// </returns>
		public int getIndexOf(ITreeNode node) {
			for (int i = 0; i < children.Count; ++i) {
				// Reference comparison, so a different node holding an equal object does not
				// match.
				if (children[i] == node)
					return i;
			}
			return - 1;
		}
		
		/// <summary> Gets the index of this node in its parent.
		/// 
		/// </summary>
		/// <returns> The index, 0 if detached from tree.
		/// </returns>
		public int getIndex() {
			// A detached node reports 0, the same as a first child; use getParent to tell the two
			// apart.
			if (parent != null)
				return parent.getIndexOf(this);
			return 0;
		}
		
		public int getTreeIndex() {
			return 0;
		}
		
		public int getTreeIndexOf(ITreeNode node) {
			return 0;
		}
		
		/// <summary> Gets the number of children this node has.
		/// 
		/// </summary>
		/// <returns> The number of children this node has.
		/// </returns>
		public int getNumChildren() {
			return children.Count;
		}
		
		/// <summary> Gets the child at the specified index.
		/// 
		/// </summary>
		/// <returns> The child at the specified index.
		/// </returns>
		public ITreeNode getChildAt(int index) {
			return (ITreeNode) children[index];
		}
		
		/// <summary> Send a changed event on this node.</summary>
		public void  changed() {
			// Only the structure is untouched here; kind 1 is sent from this method alone.
			tree.treeChanged(new TreeEvent(1, this));
		}
		
		/// <summary> Adds the specified node as a child of this node.</summary>
		private void  addChild(SimpleTreeNode node) {
			// The parent link and the list entry are set together, because removal and moves rely
			// on both agreeing.
			node.parent = this;
			children.Add(node);
		}
		
		/// <summary> Inserts the specified node within the list of children at the
		/// specified index.
		/// </summary>
		private void  insertChildAt(SimpleTreeNode node, int index) {
			node.parent = this;
			children.Insert(index, node);
		}
		
		/// <summary> Removes a child from the list of children.</summary>
		private void  removeChild(SimpleTreeNode node) {
			node.parent = null;
			// ArrayList.Remove drops only the first match and does nothing if the node is absent.
			children.Remove(node);
		}
		
		/// <summary> Creates a new child node.</summary>
		public ITreeNode createChild(System.Object _object) {
			SimpleTreeNode node = new SimpleTreeNode(tree, _object);
			// The list is edited under the tree lock, and the event is raised after the lock is
			// released, so listeners run without holding it.
			lock (tree) {
				addChild(node);
			}
			tree.treeChanged(new TreeEvent(0, node));
			return node;
		}
		
		/// <summary> Creates a new node and inserts it at the given index.
		/// 
		/// </summary>
		/// <param name="int">Index to insert new node.
		/// </param>
		/// <param name="Object">The user object.
		/// </param>
		/// <returns> The newly created node.
		/// </returns>
		public ITreeNode createChildAt(int index, System.Object _object) {
			SimpleTreeNode node = new SimpleTreeNode(tree, _object);
			lock (tree) {
				insertChildAt(node, index);
			}
			tree.treeChanged(new TreeEvent(0, node));
			return node;
		}
		
		/// <summary> Changes the node's parent.
		/// 
		/// </summary>
		/// <param name="int">Parent to move child into.
		/// 
		/// </param>
		/// <returns> True if the parent could be moved, false otherwise.
		/// </returns>
		public bool moveTo(ITreeNode destParent, int index) {
			SimpleTreeNode oldParent = parent;
			lock (tree) {
				// The node is removed before it is inserted, so the index counts positions in the
				// destination list without this node. With the same parent, [a, this, b, c] moved
				// to index 2 becomes [a, b, this, c].
				oldParent.removeChild(this);
				((SimpleTreeNode) destParent).insertChildAt(this, index);
			}
			tree.treeChanged(new TreeEvent(2, this, oldParent));
			return true;
		}
		
		/// <summary> Changes the node's parent and puts the node at the end of
		/// the parent's list of children.
		/// 
		/// </summary>
		/// <returns> True if moved, false otherwise.
		/// </returns>
		public bool moveTo(ITreeNode destParent) {
			SimpleTreeNode oldParent;
			lock (tree) {
				oldParent = parent;
				if (oldParent != null) {
					oldParent.removeChild(this);
					((SimpleTreeNode) destParent).addChild(this);
				}
				else
					throw new IllegalTreeActionException("Cannot move the root node, or a previously removed node.");
			}
			tree.treeChanged(new TreeEvent(2, this, oldParent));
			return true;
		}
		
		/// <summary> Changes the node's index within its parents's list of children.
		/// 
		/// </summary>
		/// <param name="int">New index within the present parent.
		/// </param>
		/// <returns> True if it got moved, false otherwise.
		/// </returns>
		public bool moveTo(int index) {
			// The same tree reference is used for both the lock and the event.
			SimpleTree tree = this.tree;
			lock (tree) {
				if (parent != null) {
					SimpleTreeNode currentParent = parent;
					currentParent.removeChild(this);
					// The index counts positions after removal. For example, [this, a, b] moved to
					// index 1 gives [a, this, b].
					currentParent.insertChildAt(this, index);
				}
				else
					throw new IllegalTreeActionException("Cannot move the root node, or a previously removed node.");
			}
			// The old parent slot is null here because the parent stays the same.
			tree.treeChanged(new TreeEvent(2, this, null));
			return true;
		}
		
		/// <summary>Removes all children of this node using removeNode().</summary>
		internal void  removeAllChildren() {
			// The loop counts down because each removeNode shrinks the list. Counting up would
			// skip every second child.
			for (int i = children.Count; --i >= 0;)
				((SimpleTreeNode) children[i]).removeNode();
		}
		
		/// <summary> Removes this node from the tree, depending on user being able to
		/// remove nodes from the tree at all.
		/// 
		/// </summary>
		/// <returns> True if the node could be removed, false otherwise.
		/// </returns>
		public bool removeNode() {
			SimpleTreeNode oldParent;
			lock (tree) {
				oldParent = parent;
				if (oldParent != null) {
					// Descendants are removed depth first, and each sends its own removal event
					// before this node's event.
					removeAllChildren();
					oldParent.removeChild(this);
				}
				else
					throw new IllegalTreeActionException("Cannot remove the root node, or a previously removed node.");
			}
			// The old parent is passed explicitly because parent is already null by this point.
			tree.treeChanged(new TreeEvent(3, this, oldParent));
			return true;
		}
	}
}
